/*
 * Reads appointment fields from one item's property table, emailObj.bcTableItems, which maps
 * numeric identifiers to leaf table entries. Each public property picks one or more identifiers
 * and decodes them through GetIntValue, GetStringValue or GetDateTimeValue, which return 0 or ""
 * instead of throwing when an entry is missing or unreadable. Several properties fall back through
 * a list of identifiers, taking either the first usable value or the longest one.
 * GetAppointmentStartDate also stores the matching end date in _endDate, so GetAppointmentEndDate
 * only has something to return after the start date has been read. _32Bit_IndexNode splits a raw
 * index node buffer into its item data and header bytes.
 */
using System;
using System.Collections.Generic;

namespace OSTRepairWizard
{
    public class PSTRepairAppointmentReader
    {
        /// <summary>
        /// Source of bcTableItems for every lookup; the constructor stores whatever it is given,
        /// and a null here makes each lookup helper fall into its catch and return its empty value.
        /// </summary>
        PSTRepairEmailStructure emailObj = null;
        /// <summary>
        /// Within this class only GetAppointmentStartDate writes this, and only when it finds a
        /// valid start and end pair; it stays null until then, and a later read that finds no pair
        /// leaves the earlier value in place.
        /// </summary>
        public string _endDate = null;
        public PSTRepairAppointmentReader(PSTRepairEmailStructure emailStruct)
        {
            emailObj = emailStruct;
        }

        public string GetAppointmentEndDate
        {
            get
            {
                // Null and empty both come back as "", so a caller that reads this before
                // GetAppointmentStartDate gets "" rather than null.
                string endDate = ((string.IsNullOrEmpty(_endDate)) ? "" : _endDate);
                return endDate;
            }
        }

        public string GetAppointmentLabelGUI
        {
            get
            {
                string ans;

                // Values 0 to 10 map to fixed names, e.g. 5 gives "Must Attend"; anything else
                // gives "None", and so does the 0 that GetIntValue returns for a missing entry.
                switch (GetAppointmentLabelSaving)
                {
                    case 0:
                        ans = "None";
                        break;
                    case 1:
                        ans = "Important";
                        break;
                    case 2:
                        ans = "Business";
                        break;
                    case 3:
                        ans = "Personal";
                        break;
                    case 4:
                        ans = "Vacation";
                        break;
                    case 5:
                        ans = "Must Attend";
                        break;
                    case 6:
                        ans = "Travel Required";
                        break;
                    case 7:
                        ans = "Needs Preparation";
                        break;
                    case 8:
                        ans = "Birthday";
                        break;
                    case 9:
                        ans = "Anniversary";
                        break;    
                    case 10:
                        ans = "Phone Call";
                        break;
                    default:
                        ans = "None";
                        break;
                }

                return ans;
            }
        }

        public int GetAppointmentLabelSaving
        {
            // Raw label number from identifier 0x8014, or 0 when the entry is absent.
            get { return GetIntValue(0x8014); }
        }

        public string GetAppointmentLocation
        {
            get
            {
                string result = null;

                // Keeps the longest of four string values; the comparison is strictly greater, so
                // on equal lengths the earlier identifier wins. Example: 0x8023 gives "" and
                // 0x802c gives "Room 4", so "Room 4" is kept unless 0x800e or 0x8016 is longer.
                string ans1 = GetStringValue(0x8023);
                result = ans1;

                string ans2 = GetStringValue(0x802c);
                if (ans2.Length > result.Length)
                {
                    result = ans2;
                }

                string ans3 = GetStringValue(0x800e);
                if (ans3.Length > result.Length)
                {
                    result = ans3;
                }

                string ans4 = GetStringValue(0x8016);
                if (ans4.Length > result.Length)
                {
                    result = ans4;
                }

                return result;
            }
        }

        public string GetAppointmentModifiedDate
        {
            get
            {
                // Tries 0x0e06, then 0x3007, then 0x3008, returning the first that
                // GetDateTimeValue can decode; if none can, the result is "".
                string appModifiedDate = GetDateTimeValue(0x0e06);
                if(string.IsNullOrEmpty(appModifiedDate))
                {
                    appModifiedDate = GetDateTimeValue(0x3007);
                    if (string.IsNullOrEmpty(appModifiedDate))
                    {
                        appModifiedDate = GetDateTimeValue(0x3008);
                        return appModifiedDate;
                    }
                    return appModifiedDate;
                }

                return appModifiedDate;
            }
        }

        public string GetAppointmentNotes
        {
            get { return GetStringValue(0x1000); }
        }

        public string GetAppointmentRecurrence
        {
            get
            {
                // Falls back to 0x8036 only when 0x802e yields null or empty, and the fallback is
                // returned as it is, even if it is empty too.
                string repeat = GetStringValue(0x802e);
                if(string.IsNullOrEmpty(repeat))
                {
                    repeat = GetStringValue(0x8036);
                    return repeat;
                }

                return repeat;
            }
        }

        public string GetAppointmentStartDate
        {
            get
            {
                string start = null;
                string end = null;

                // Checks eight start/end identifier pairs in a fixed order and accepts the first
                // where both dates decode and the start is strictly earlier than the end; equal
                // dates or a reversed pair move on to the next pair. Example: 0x0060 and 0x0061
                // are missing, 0x8006 holds 09:00 and 0x8007 holds 10:00, so the 09:00 text is
                // returned and the 10:00 text goes into _endDate.
                start = GetDateTimeValue(0x0060);
                end = GetDateTimeValue(0x0061);
                if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                {
                    if (DateTime.Parse(start) < DateTime.Parse(end))
                    {
                        // The end date is stored before returning so that GetAppointmentEndDate
                        // reports the end from the same pair as the start.
                        _endDate = end;
                        return start;
                    }
                }

                start = GetDateTimeValue(0x8006);
                end = GetDateTimeValue(0x8007);
                if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                {
                    if (DateTime.Parse(start) < DateTime.Parse(end))
                    {
                        _endDate = end;
                        return start;
                    }
                }

                start = GetDateTimeValue(0x800b);
                end = GetDateTimeValue(0x800c);
                if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                {
                    if (DateTime.Parse(start) < DateTime.Parse(end))
                    {
                        _endDate = end;
                        return start;
                    }
                }

                start = GetDateTimeValue(0x801c);
                end = GetDateTimeValue(0x801d);
                if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                {
                    if (DateTime.Parse(start) < DateTime.Parse(end))
                    {
                        _endDate = end;
                        return start;
                    }
                }

                start = GetDateTimeValue(0x8024);
                // In this pair and in the 0x8026/0x8025 pair below, the start identifier is the
                // higher number of the two.
                end = GetDateTimeValue(0x8023);
                if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                {
                    if (DateTime.Parse(start) < DateTime.Parse(end))
                    {
                        _endDate = end;
                        return start;
                    }
                }

                start = GetDateTimeValue(0x8026);
                end = GetDateTimeValue(0x8025);
                if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                {
                    if (DateTime.Parse(start) < DateTime.Parse(end))
                    {
                        _endDate = end;
                        return start;
                    }
                }

                start = GetDateTimeValue(0x8048);
                end = GetDateTimeValue(0x8049);
                if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                {
                    if (DateTime.Parse(start) < DateTime.Parse(end))
                    {
                        _endDate = end;
                        return start;
                    }
                }

                start = GetDateTimeValue(0x804e);
                end = GetDateTimeValue(0x804f);
                if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                {
                    if (DateTime.Parse(start) < DateTime.Parse(end))
                    {
                        _endDate = end;
                        return start;
                    }
                }

                // No pair qualified; _endDate is left as it was, so it keeps any value from an
                // earlier successful read.
                return "";
            }
        }

        public string GetAppointmentSubject
        {
            get { return GetStringValue(0x0070); }
        }

        public string GetBusyStatusGUI
        {
            get
            {
                string ans;

                // Maps the Outlook busy status to display text; any value outside the four named
                // cases shows as "Free".
                switch (GetBusyStatusSaving)
                {
                    case Microsoft.Office.Interop.Outlook.OlBusyStatus.olBusy:
                        ans = "Busy";
                        break;
                    case Microsoft.Office.Interop.Outlook.OlBusyStatus.olFree:
                        ans = "Free";
                        break;
                    case Microsoft.Office.Interop.Outlook.OlBusyStatus.olOutOfOffice:
                        ans = "Out of Office";
                        break;
                    case Microsoft.Office.Interop.Outlook.OlBusyStatus.olTentative:
                        ans = "Tentative";
                        break;
                    default:
                        ans = "Free";
                        break;
                }
                return ans;
            }
        }

        public Microsoft.Office.Interop.Outlook.OlBusyStatus GetBusyStatusSaving
        {
            get
            {
                // olFree is the starting value, so a missing 0x8019 entry (read as 0) and any
                // number other than 1, 2 or 3 both end as free.
                Microsoft.Office.Interop.Outlook.OlBusyStatus busyStatSaving = Microsoft.Office.Interop.Outlook.OlBusyStatus.olFree;

                int value = GetIntValue(0x8019);
                // Stored numbers: 0 free, 1 tentative, 2 busy, 3 out of office.
                switch (value)
                {
                    case 0: busyStatSaving = Microsoft.Office.Interop.Outlook.OlBusyStatus.olFree;
                        break;
                    case 1: busyStatSaving = Microsoft.Office.Interop.Outlook.OlBusyStatus.olTentative;
                        break;
                    case 2: busyStatSaving = Microsoft.Office.Interop.Outlook.OlBusyStatus.olBusy;
                        break;
                    case 3: busyStatSaving = Microsoft.Office.Interop.Outlook.OlBusyStatus.olOutOfOffice;
                        break;
                }

                return busyStatSaving;
            }
        }

        /// <summary>
        /// Formats the reminder lead time through GetTimeValues, trying the first identifier before
        /// the second; the second is used when the first holds no positive minute count, as in
        /// GetReminderValueSaving.
        /// </summary>
        public string GetReminderValueGUI
        {
            get
            {
                string remonderValueString = "";
                // Unlike GetReminderValueSaving, this formats 0x8053 even when it is zero or
                // negative: 0 gives "0" and -30 gives "-30 Min".
                remonderValueString = GetTimeValues(GetIntValue(0x804b));
                if (GetIntValue(0x804b) <= 0)
                {
                    remonderValueString = GetTimeValues(GetIntValue(0x8053));
                    return remonderValueString;
                }
                return remonderValueString;
            }
        }

        public int GetReminderValueSaving
        {
            get
            {
                // Returns 0x804b when it is positive, else 0x8053 when it is positive, else 0, so
                // the result is never negative. Example: 0x804b = 0 and 0x8053 = 15 gives 15.
                int reminderMin = GetIntValue(0x804b);
                {
                    if (reminderMin > 0) return reminderMin;
                    reminderMin = GetIntValue(0x8053);
                    return (reminderMin > 0) ? reminderMin : 0;
                }
            }
        }

        /// <summary>
        /// Returns text only for an entry whose tableData is exactly 8 bytes, decoded by
        /// PSTRepairStaticPST.GetPSTDateTimeValue; a missing entry, null data, any other length and
        /// any exception all give "", never null, so callers can test the result with
        /// string.IsNullOrEmpty.
        /// </summary>
        public string GetDateTimeValue(int identifier)
        {
            try
            {
                if (emailObj.bcTableItems.ContainsKey(identifier))
                {
                    _BC_LeafTableEntries values;
                    if (emailObj.bcTableItems.TryGetValue(identifier, out values))
                    {
                        if (values.tableData != null)
                        {
                            if (values.tableData.Length == 8)
                            {
                                DateTime convertStatic = PSTRepairStaticPST.GetPSTDateTimeValue(values.tableData);
                                // The default DateTime string, which callers parse back with
                                // DateTime.Parse and Convert.ToDateTime.
                                string strDate = convertStatic.ToString();
                                return strDate;
                            }
                        }
                    }
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Returns the entry's itemEntryValue; a missing entry and an exception both give 0, so a
        /// stored 0 cannot be told apart from an absent one.
        /// </summary>
        private int GetIntValue(int identifier)
        {
            try
            {
                _BC_LeafTableEntries values = new _BC_LeafTableEntries();
                if (emailObj.bcTableItems.TryGetValue(identifier, out values))
                {
                    return values.itemEntryValue;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Reads the first 8 bytes of tableData as an Int64 in the machine's byte order
        /// (BitConverter) and widens it to double; a null or shorter array throws inside the try
        /// and yields 0.0, as does a missing entry.
        /// </summary>
        private double GetLongValue(int identifier)
        {
            try
            {
                _BC_LeafTableEntries values = new _BC_LeafTableEntries();
                if (emailObj.bcTableItems.TryGetValue(identifier, out values))
                {
                    return BitConverter.ToInt64(values.tableData, 0);
                }
            }
            catch { }
            return 0.0;
        }

        /// <summary>
        /// Missing entries and exceptions give "". An entry of exactly 8 bytes whose last byte is 1
        /// also gives "" without decoding; every other entry is decoded by
        /// PSTRepairTableItemName.GetTableItemName using its itemDataType and then passed through
        /// Constants._ClearUnwantedString.
        /// </summary>
        private string GetStringValue(int identifier)
        {
            try
            {
                _BC_LeafTableEntries values = new _BC_LeafTableEntries();
                if (emailObj.bcTableItems.TryGetValue(identifier, out values))
                {
                    if (values.tableData != null)
                    {
                        if (values.tableData.Length == 8)
                        {
                            if (values.tableData[7] == 1)
                            {
                                return "";
                            }
                        }
                    }

                    string tableValue = PSTRepairTableItemName.GetTableItemName(values.tableData, values.itemDataType);
                    return Constants._ClearUnwantedString(tableValue);
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// "hours" holds whole hours and "leftoverMinutes" the leftover minutes. Days
        /// count as 8 hours and weeks as 40 hours. Examples: 3360 gives "1.4 weeks", 1440 gives
        /// "3.0 days", 120 gives "2.0 Hours", 90 gives "90 Min", 15 gives "15 Min", 0 gives "0".
        /// </summary>
        private string GetTimeValues(double minutes)
        {
            // The int casts drop any fraction before the split, e.g. 90.7 becomes 1 hour and 30
            // minutes, but the branches that print minutes still print the unrounded value, giving
            // "90.7 Min".
            double hours = 0.0, leftoverMinutes = 0.0;
            hours = ((int)minutes / 60);
            leftoverMinutes = ((int)minutes % 60);

            // Exact hour counts of at least 56 (seven 8-hour days) are shown in 40-hour weeks.
            if (leftoverMinutes == 0 && hours >= 56)
            {
                double multiWeek = minutes / (60 * 40);
                // The ".0####" format keeps one to five decimals with the current culture's
                // separator and no leading integer zero, so 1.4 prints as "1.4" and 0.5 would
                // print as ".5".
                return multiWeek.ToString(".0####") + "\u0020weeks";
            }
            else if (leftoverMinutes == 0 || hours < 56)
            {
                if (leftoverMinutes == 0 && hours >= 8 && hours <= 56)
                {
                    double time1 = hours / 8;
                    return time1.ToString(".0####") + "\u0020days";
                }
                else if (leftoverMinutes != 0 && hours >= 8 && hours < 56)
                {
                    // Uneven times of 8 hours or more show fractional hours, e.g. 510 minutes (8 h
                    // 30) gives "8.5 Hours".
                    double time2 = minutes / 60.0;
                    return time2.ToString(".0####") + "\u0020Hours";
                }
                else if (leftoverMinutes == 0 && hours >= 1 && hours < 8)
                {
                    return hours.ToString(".0####") + "\u0020Hours";
                }
                else if (leftoverMinutes != 0 && hours >= 1 && hours < 8)
                {
                    // Between 1 and 8 hours with leftover minutes the raw minute count is shown,
                    // e.g. 150 gives "150 Min".
                    return (minutes) + "\u0020Min";
                }
                // For non-negative input only counts under one hour reach here: 0 prints as "0"
                // and 1 to 59 minutes as the count followed by " Min".
                return (leftoverMinutes == 0 || hours != 0) ? (minutes).ToString() : (minutes) + "\u0020Min"; 
            }
            else
            {
                // Uneven counts of 56 hours or more fall back to 8-hour days, e.g. 3390 minutes
                // (56 h 30) gives 3390 / 480 = 7.0625, shown as "7.0625 days".
                double numDay = minutes / (60 * 8);
                return numDay.ToString(".0####") + "\u0020days";
            }
        }

        /// <summary>
        /// Walks a snapshot of every key in bcTableItems, reading each entry as an int, as a string
        /// and, for 8-byte data, as date text through PSTRepairStaticPST.GetDateTimeValue; the
        /// values stay in locals, so it returns nothing and changes no field. It has no try of its
        /// own, so a null emailObj throws here.
        /// </summary>
        private void TestOnly()
        {
            // Copying the keys into a list lets the loop index them by position.
            List<int> indexValueOnly = new List<int>(emailObj.bcTableItems.Keys);
            for (int i = 0; i < indexValueOnly.Count; i++)
            {
                _BC_LeafTableEntries values = new _BC_LeafTableEntries();
                if (emailObj.bcTableItems.TryGetValue(indexValueOnly[i], out values))
                {
                    int intValue = GetIntValue(indexValueOnly[i]);
                    string stringValue = intValue.ToString();
                    string textValue = GetStringValue(indexValueOnly[i]);
                    if (values.tableData != null)
                    {
                        if (values.tableData.Length == 8)
                        {
                            textValue = PSTRepairStaticPST.GetDateTimeValue(values.tableData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Splits a raw index node buffer: bytes 0 to 495 are item data, bytes 496 to 499 are the item
    /// count, maximum item count, item size and node level, and bytes 500 to 501 are the type
    /// indicator. The array needs at least 500 bytes, or 502 when flag is true, or the constructor
    /// throws.
    /// </summary>
    public struct _32Bit_IndexNode
    {
        public byte[] nodeItemsData;
        public byte numberOfItems;
        public byte maximumItems;
        public byte itemSize;
        public byte nodeLevel;
        public byte[] typeIndicator;
        public _32Bit_IndexNode(byte[] array, bool flag)
        {
            // Both arrays are allocated even when flag is false, so every field is assigned; in
            // that case they stay zero-filled.
            nodeItemsData = new byte[496];
            typeIndicator = new byte[2];

            int pos = 0;

            // With flag false only the four header bytes are read, and neither the item data nor
            // the type indicator is copied.
            if (flag == true)
            {
                Buffer.BlockCopy(array, 0, nodeItemsData, 0, (int)nodeItemsData.Length);
            }

            pos += 496;
            numberOfItems = array[pos++];
            maximumItems = array[pos++];
            itemSize = array[pos++];
            nodeLevel = array[pos++];

            if (flag == true) { Buffer.BlockCopy(array, pos, typeIndicator, 0, (int)typeIndicator.Length); }

        }
    }
}
