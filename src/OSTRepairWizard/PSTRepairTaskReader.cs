/*
 * Turns one parsed item's property table into task fields, both as text for display and as Outlook
 * values for saving. The constructor keeps a PSTRepairEmailStructure, and every property looks up
 * entries in its bcTableItems dictionary by numeric identifier through the converters at the
 * bottom. Those converters swallow exceptions and return a default (0, -1, null or ""), so a
 * missing or malformed entry yields a fallback instead of an error. Date properties try several
 * identifiers in a fixed order and take the first non-empty text. Properties ending in GUI format
 * text for the screen, while those ending in Saving return the raw number or Outlook enum that the
 * GUI variant is built from.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace OSTRepairWizard
{
    public class PSTRepairTaskReader
    {
        /// <summary>
        /// Source of every value read here; it is only assigned in the constructor, so properties
        /// can be read in any order and any number of times.
        /// </summary>
        private PSTRepairEmailStructure taskStructure;

        /// <summary>
        /// No entry is read here; each property access looks up the dictionary at that moment, so
        /// the values reflect its contents at read time.
        /// </summary>
        public PSTRepairTaskReader(PSTRepairEmailStructure emailStruct)
        {
            taskStructure = emailStruct;
        }

        #region ReadTaskProperties

        /// <summary>
        /// property to return actual work string on GUI
        /// </summary>
        public string TaskActualWorkGUI
        {
            get
            {
                // The stored integer goes to ReturnTimeString as minutes, e.g. 600 becomes "1.25
                // days"; a missing entry gives 0, shown as "0".
                return ReturnTimeString(GetTableItemValue(0x801A));
            }
        }

        /// <summary>
        /// property to return actual work int value
        /// </summary>
        public int TaskActualWorkSaving
        {
            get
            {
                // Same entry as TaskActualWorkGUI without formatting; 0 when the entry is missing
                // or the lookup throws.
                return GetTableItemValue(0x801A);
            }
        }

        /// <summary>
        /// property to return assigned to
        /// </summary>
        public string TaskAssignedTo
        {
            get
            {
                // Like every string property here, this can return null, so callers must handle
                // it.
                return GetTableItemValueString(0x0E04);
            }
        }

        /// <summary>
        /// property to return billing information
        /// </summary>
        public string TaskBillingInfo
        {
            get
            {
                return GetTableItemValueString(0x8051);
            }
        }

        /// <summary>
        /// property to return companies info
        /// </summary>
        public string TaskCompaniesInfo
        {
            get
            {
                string cInfo = GetTableItemValueString(0x8052);
                // A null from the lookup passes through unchanged, which keeps the Replace calls
                // from running on it.
                if(cInfo != null)
                {
                    // Each literal is removed wherever it occurs and surrounding spaces stay, e.g.
                    // "ab IPM.Report.Complete" becomes "ab ".
                    cInfo = cInfo.Replace("IPM.Recall.Report", "");
                    cInfo = cInfo.Replace("IPM.Report.Abandon", "");
                    cInfo = cInfo.Replace("IPM.Report.Complete", "");
                }
                return cInfo;
            }
        }

        /// <summary>
        /// Property to return completed date of task
        /// </summary>
        public string TaskCompletedDate
        {
            get
            {
                string completedDate;
                try
                {
                    // Only an exactly 8-byte payload yields text; a missing entry or any other
                    // length gives "", so the result is "None".
                    string strCopDate = GetDateTimeValue(0x801C);
                    if(string.IsNullOrEmpty(strCopDate))
                        completedDate = "None";
                    else
                    {
                        // Parse reads GetDateTimeValue's text back. A failure falls to the catch
                        // and also shows "None".
                        string toSDate = DateTime.Parse(strCopDate).ToShortDateString();
                        // A completed date of 1/1/4501 (the no-date value) is shown as "None".
                        completedDate = toSDate == new DateTime(4501, 1, 1).ToShortDateString() ? "None" : toSDate;
                    }
                }
                catch
                {
                    completedDate = "None";
                    return completedDate;
                }
                return completedDate;
            }
        }
        /// <summary>
        /// Property to return due date of task
        /// </summary>
        public string TaskDueDate
        {
            get
            {
                string taskDueDate;
                try
                {
                    // Seven identifiers are tried in order and the first non-empty text wins; e.g.
                    // if only the fifth holds an 8-byte date, that date is returned, and if none
                    // does the result is "".
                    string dueDate = GetDateTimeValue(0x801D);
                    if(string.IsNullOrEmpty(dueDate))
                    {
                        // This identifier and the last two in the chain are also fallbacks of
                        // TaskReminderDate, so both properties can end up showing the same date.
                        dueDate = GetDateTimeValue(0x8055);
                        if(string.IsNullOrEmpty(dueDate))
                        {
                            dueDate = GetDateTimeValue(0x8057);
                            if(string.IsNullOrEmpty(dueDate))
                            {
                                dueDate = GetDateTimeValue(0x803E);
                                if(string.IsNullOrEmpty(dueDate))
                                {
                                    dueDate = GetDateTimeValue(0x8015);
                                    if(string.IsNullOrEmpty(dueDate))
                                    {
                                        dueDate = GetDateTimeValue(0x803B);
                                        if(string.IsNullOrEmpty(dueDate))
                                        {
                                            dueDate = GetDateTimeValue(0x803C);
                                            taskDueDate = string.IsNullOrEmpty(dueDate) ? "" : dueDate;
                                        }
                                        else
                                            taskDueDate = dueDate;
                                    }
                                    else
                                        taskDueDate = dueDate;
                                }
                                else
                                    taskDueDate = dueDate;
                            }
                            else
                                taskDueDate = dueDate;
                        }
                        else
                            taskDueDate = dueDate;
                    }
                    else
                        taskDueDate = dueDate;
                }
                catch
                {
                    taskDueDate = "";
                    return taskDueDate;
                }
                return taskDueDate;
            }
        }

        /// <summary>
        /// Property to return mileage of task
        /// </summary>
        public string TaskMileage
        {
            get
            {
                string totalTables = taskStructure.bcTableItems.ToString();
                return GetTableItemValueString(0x8050);
            }
        }

        /// <summary>
        /// Property to return modified date of task
        /// </summary>
        public string TaskModifiedTime
        {
            get
            {
                // Returns the date text built by GetDateTimeValue, or "" when the entry is
                // missing.
                string taskModifiedTime = GetDateTimeValue(0x3008);
                return taskModifiedTime;
            }
        }

        /// <summary>
        /// Property to return notes
        /// </summary>
        public string TaskNotes
        {
            get
            {
                return GetTableItemValueString(0x1000);
            }
        }

        /// <summary>
        /// Property to return percentage complete string on GUI
        /// </summary>
        public string TaskPercentageCompleteGUI
        {
            get
            {
                string percentage;
                // GetTableItemValueDouble returns -1 for a missing or unreadable entry, and 0
                // for an out-of-range value; only -1 falls back to the second identifier.
                double pRate = GetTableItemValueDouble(0x8018);
                if(pRate == -1)
                {
                    pRate = GetTableItemValueDouble(0x80AD);
                    // The fraction is scaled to percent as text, e.g. 0.25 gives "25 %"; when both
                    // identifiers are unusable the text is "0 %".
                    percentage = pRate == -1 ? "0 %" : (pRate * 100) + " %";
                }
                else
                {
                    percentage = (pRate * 100) + " %";
                }
                return percentage;
            }
        }

        /// <summary>
        /// Property to return percentage complete double value
        /// </summary>
        public double TaskPercentageCompleteSaving
        {
            get
            {
                // Same fallback as TaskPercentageCompleteGUI, but returns the 0 to 1 fraction
                // itself, with 0.0 when both lookups fail.
                double pRate = GetTableItemValueDouble(0x8018);
                if(pRate == -1)
                {
                    pRate = GetTableItemValueDouble(0x80AD);
                    return pRate == -1 ? 0.0 : pRate;
                }
                return pRate;
            }
        }

        /// <summary>
        /// Property to return priority string on GUI
        /// </summary>
        public string TaskPriorityGUI
        {
            get
            {
                // TaskPrioritySaving only returns Low, Normal or High, so one of the three labels
                // is always chosen and the empty default never reaches the caller.
                Outlook.OlImportance prioritySaving = TaskPrioritySaving;
                string taskPriority = "";
                if (prioritySaving == Outlook.OlImportance.olImportanceLow)
                    taskPriority = @"Low Priority";
                else if (prioritySaving == Outlook.OlImportance.olImportanceNormal)
                    taskPriority = @"Normal";
                else if (prioritySaving == Outlook.OlImportance.olImportanceHigh)
                    taskPriority = @"High Priority";
                return taskPriority;
            }
        }

        /// <summary>
        /// Property to return priority value for saving
        /// </summary>
        public Outlook.OlImportance TaskPrioritySaving
        {
            get
            {
                Outlook.OlImportance  taskPriority;
                int val = GetTableItemValue(0x0026);
                // -1 maps to Low, 0 to Normal and 1 to High; any other stored number also gives
                // Normal, and since GetTableItemValue returns 0 for a missing entry, an absent
                // priority reads as Normal too.
                if(val == -1)
                    taskPriority = Outlook.OlImportance.olImportanceLow;
                else if(val == 0)
                    taskPriority = Outlook.OlImportance.olImportanceNormal;
                else
                    taskPriority = val == 1 ? Outlook.OlImportance.olImportanceHigh : Outlook.OlImportance.olImportanceNormal;
                return taskPriority;
            }
        }

        /// <summary>
        /// Property to return reminder time
        /// </summary>
        public string TaskReminderDate
        {
            get
            {
                string reminderDate;
                try
                {
                    // Four identifiers are tried in order and the first non-empty text wins; the
                    // last three are shared with TaskDueDate's fallbacks.
                    string dueDate = GetDateTimeValue(0x8054);
                    if(string.IsNullOrEmpty(dueDate))
                    {
                        dueDate = GetDateTimeValue(0x8055);
                        if(string.IsNullOrEmpty(dueDate))
                        {
                            dueDate = GetDateTimeValue(0x803B);
                            if(string.IsNullOrEmpty(dueDate))
                            {
                                dueDate = GetDateTimeValue(0x803C);
                                reminderDate = string.IsNullOrEmpty(dueDate) ? "" : dueDate;
                            }
                            else
                                reminderDate = dueDate;
                        }
                        else
                            reminderDate = dueDate;
                    }
                    else
                        reminderDate = dueDate;
                }
                catch
                {
                    reminderDate = "";
                    return reminderDate;
                }

                return reminderDate;
            }
        }

        /// <summary>
        /// Property to return task assignment reminder time 
        /// </summary>
        public string TaskReminderTime
        {
            get
            {
                string taskReminderTime;
                try
                {
                    // Parse reads the reminder text back. An empty or unparsable value makes
                    // Parse throw, which gives "".
                    string time = DateTime.Parse(this.TaskReminderDate).ToShortTimeString();
                    taskReminderTime = time;
                }
                catch
                {
                    taskReminderTime = "";
                }
                // So this is "" whenever TaskReminderDate is "", and otherwise the time part of
                // that date text.
                return taskReminderTime;
            }
        }
        /// <summary>
        /// Property to return start date of task
        /// </summary>
        public string TaskStartDate
        {
            get
            {
                string taskStartDate;
                try
                {
                    // Four identifiers are tried in order and the first non-empty text wins; the
                    // result is "" when none holds an 8-byte date.
                    string tStartDate = GetDateTimeValue(0x801E);
                    if(string.IsNullOrEmpty(tStartDate))
                    {
                        tStartDate = GetDateTimeValue(0x8056);

                        if(string.IsNullOrEmpty(tStartDate))
                        {
                            tStartDate = GetDateTimeValue(0x8019);

                            if(string.IsNullOrEmpty(tStartDate))
                            {
                                tStartDate = GetDateTimeValue(0x803D);

                                taskStartDate = string.IsNullOrEmpty(tStartDate) ? "" : tStartDate;
                            }
                            else
                            {
                                taskStartDate = tStartDate;
                            }
                        }
                        else
                        {
                            taskStartDate = tStartDate;
                        }

                    }
                    else
                    {
                        taskStartDate = tStartDate;
                    }
                }
                catch
                {
                    taskStartDate = "";
                    return taskStartDate;
                }
                return taskStartDate;
            }
        }

        /// <summary>
        /// Property to return status string on GUI
        /// </summary>
        public string TaskStatusGUI
        {
            get
            {
                // TaskStatusSaving returns only the five values tested below, so one label is
                // always set.
                Outlook.OlTaskStatus statusSave = TaskStatusSaving;
                string taskStatus = "";
                if (statusSave == Outlook.OlTaskStatus.olTaskComplete)
                    taskStatus = @"Completed";
                else if (statusSave == Outlook.OlTaskStatus.olTaskDeferred)
                    taskStatus = @"Deferred";
                else if (statusSave == Outlook.OlTaskStatus.olTaskInProgress)
                    taskStatus = @"In Progress";
                else if (statusSave == Outlook.OlTaskStatus.olTaskNotStarted)
                    taskStatus = @"Not Started";
                else if (statusSave == Outlook.OlTaskStatus.olTaskWaiting)
                    taskStatus = @"Waiting on someone else";
                return taskStatus;
            }
        }

        /// <summary>
        /// Property to return status value for saving
        /// </summary>
        public Outlook.OlTaskStatus TaskStatusSaving
        {
            get
            {
                int tStatus = GetTableItemValue(0x8012);
                Outlook.OlTaskStatus taskStatus = Outlook.OlTaskStatus.olTaskNotStarted;
                // Stored 0 to 4 map to Not Started, In Progress, Complete, Waiting and Deferred; a
                // missing entry reads as 0, and any other number keeps the Not Started default.
                if (tStatus == 0)
                    taskStatus = Outlook.OlTaskStatus.olTaskNotStarted;
                else if (tStatus == 1)
                    taskStatus = Outlook.OlTaskStatus.olTaskInProgress;
                else if (tStatus == 2)
                    taskStatus = Outlook.OlTaskStatus.olTaskComplete;
                else if (tStatus == 3)
                    taskStatus = Outlook.OlTaskStatus.olTaskWaiting;
                else if (tStatus == 4)
                    taskStatus = Outlook.OlTaskStatus.olTaskDeferred;

                return taskStatus;
            }
        }

        /// <summary>
        /// Property to return subject of task
        /// </summary>
        public string TaskSubject
        {
            get
            {
                return GetTableItemValueString(0x0037);
            }
        }

        /// <summary>
        /// Property to return total work string on GUI
        /// </summary>
        public string TaskTotalWorkGUI
        {
            get
            {
                // Formatted through ReturnTimeString like TaskActualWorkGUI, e.g. a stored 120
                // becomes "2 hrs".
                return ReturnTimeString(GetTableItemValue(0x801B));
            }
        }

        /// <summary>
        /// Property to return total work int value for saving
        /// </summary>
        public int TaskTotalWorkSaving
        {
            get
            {
                return GetTableItemValue(0x801B);
            }
        }

        #endregion

        #region DataConverter

        /// <summary>
        /// this method returns date time value from blk table entry
        /// </summary>
        /// <param name="identifier">data type</param>
        /// <returns>string date</returns>
        public string GetDateTimeValue(int identifier)
        {
            try
            {
                // Text comes back only when the identifier exists and its payload is exactly 8
                // bytes; a null or other-length payload, a missing identifier or any exception
                // gives "".
                if (taskStructure.bcTableItems.ContainsKey(identifier))
                {
                    _BC_LeafTableEntries dval = new _BC_LeafTableEntries();
                    if (taskStructure.bcTableItems.TryGetValue(identifier, out dval))
                    {
                        if (dval.tableData != null)
                        {
                            if (dval.tableData.Length == 8)
                            {
                                DateTime date = PSTRepairStaticPST.GetPSTDateTimeValue(dval.tableData);
                                // The default DateTime string, which callers parse back with
                                // DateTime.Parse.
                                return date.ToString();
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// this method returns integer value from blk table entry
        /// </summary>
        /// <param name="identifier">data type</param>
        /// <returns>integer</returns>
        private int GetTableItemValue(int identifier)
        {
            try
            {
                // The new instance only fills the out parameter, and TryGetValue overwrites it
                // whether or not the key exists.
                _BC_LeafTableEntries dval = new _BC_LeafTableEntries();
                // Returns the entry's itemEntryValue; a missing identifier or an exception gives
                // 0, which callers cannot tell apart from a stored 0.
                if (taskStructure.bcTableItems.TryGetValue(identifier, out dval))
                {
                    return dval.itemEntryValue;
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// this method returns double value from blk table entry
        /// </summary>
        /// <param name="identifier">data type</param>
        /// <returns>double</returns>
        private double GetTableItemValueDouble(int identifier)
        {
            try
            {
                _BC_LeafTableEntries dval = new _BC_LeafTableEntries();
                if (taskStructure.bcTableItems.TryGetValue(identifier, out dval))
                {
                    // Reads the first eight bytes as a double. A null or shorter payload throws
                    // and ends in the -1 return.
                    double dbval = BitConverter.ToDouble(dval.tableData, 0);
                    // Values outside 0 to 1 become 0 rather than the nearer bound, e.g. 1.5 and
                    // -0.2 both give 0, so callers keep them instead of trying their second
                    // identifier.
                    if (dbval < 0 || dbval > 1)
                        return 0;
                    else return dbval;
                }
            }
            catch
            {
            }
            // This -1 is the signal the percentage properties test for before trying another
            // identifier.
            return -1;
        }

        /// <summary>
        /// this method returns string value from blk table entry
        /// </summary>
        /// <param name="identifier">data type</param>
        /// <returns>string</returns>
        private string GetTableItemValueString(int identifier)
        {
            try
            {
                _BC_LeafTableEntries dval = new _BC_LeafTableEntries();
                if (taskStructure.bcTableItems.TryGetValue(identifier, out dval))
                {
                    // An 8-byte payload whose last byte is 1 returns null before any conversion;
                    // every other payload, null ones included, goes to GetTableItemName with the
                    // entry's data type.
                    if (dval.tableData != null)
                    {
                        if (dval.tableData.Length == 8)
                        {
                            if (dval.tableData[7] == 1)
                                return null;
                        }
                    }

                    string value = PSTRepairTableItemName.GetTableItemName(dval.tableData, dval.itemDataType);

                    // The converted text passes through Constants._ClearUnwantedString before it
                    // is returned; an exception in either call ends in null.
                    return Constants._ClearUnwantedString(value);
                }
            }
            catch
            {
            }
            // Null stands both for a missing identifier and for a failed conversion.
            return null;
        }

        /// <summary>
        /// method to return weeks, days, hours or minutes from a minute value
        /// </summary>
        /// <param name="timeInMiniute">double value</param>
        /// <returns>time</returns>
        private string ReturnTimeString(double timeInMiniute)
        {
            double hours = 0;
            double leftoverMinutes = 0;
            // Integer division and remainder on the truncated value: whole hours and leftover minutes.
            hours = (int)timeInMiniute / 60;
            leftoverMinutes = (int)timeInMiniute % 60;
            // Cases are checked on whole hours and leftover minutes, and #.### drops trailing
            // zeros. At 56 hours or more with no leftover the total is divided by 2400, e.g. 3600
            // gives "1.5 wks" and 4800 gives "2 wks"; with a leftover it is divided by 480, e.g.
            // 3384 (56 h 24 min) gives "7.05 days".
            if (leftoverMinutes == 0 && hours >= 56.0)
            {
                return (timeInMiniute / 2400).ToString("#.###") + " wks";
            }
            if (leftoverMinutes != 0 && hours >= 56.0)
            {
                return (timeInMiniute / 480).ToString("#.###") + " days";
            }
            // From 8 to under 56 hours, whole hours are divided by 8, e.g. 600 gives "1.25 days";
            // with a leftover the total is shown in hours, e.g. 630 gives "10.5 hrs".
            if (leftoverMinutes == 0 && hours >= 8.0 && hours < 56.0)
            {
                return (hours / 8).ToString("#.###") + " days";
            }
            if (leftoverMinutes != 0 && hours >= 8.0 && hours < 56.0)
            {
                return (timeInMiniute / 60).ToString("#.###") + " hrs";
            }
            // From 1 to under 8 hours, 120 gives "2 hrs", while 90 has a leftover and gives "90
            // mins".
            if (leftoverMinutes == 0 && hours >= 1.0 && hours < 8.0)
            {
                return hours.ToString("#.###") + " hrs";
            }
            if (leftoverMinutes != 0 && hours >= 1.0 && hours < 8.0)
            {
                return timeInMiniute + " mins";
            }
            // Below one hour, hours is 0, so this branch takes only a zero leftover, i.e. an input
            // under one minute, returned without a unit (0 gives "0"); -60 or less also lands here
            // because hours is nonzero. An input such as 45 falls through to "45 mins".
            if (leftoverMinutes == 0 || hours != 0)
            {
                return timeInMiniute.ToString();
            }
            return timeInMiniute + " mins";
        }

        /// <summary>
        /// Method to read messages and property values
        /// </summary>
        private void PrintMessageProperties()
        {
            // The keys are copied into a list and each one is walked, building text for its entry:
            // the string conversion, replaced by PSTRepairStaticPST.GetDateTimeValue's text when
            // the payload is 8 bytes.
            var keyList = new List<int>(taskStructure.bcTableItems.Keys);
            for(int i = 0; i < keyList.Count; i++)
            {
                _BC_LeafTableEntries dval = new _BC_LeafTableEntries();
                if(taskStructure.bcTableItems.TryGetValue(keyList[i], out dval))
                {
                    string sval = GetTableItemValueString(keyList[i]);
                    if(dval.tableData != null)
                    {
                        if(dval.tableData.Length == 8)
                        {
                            sval = PSTRepairStaticPST.GetDateTimeValue(dval.tableData);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
