/*
 * Helpers for the repair UI: comparing sets of long keys, exporting leaf-table entries as
 * delimited text lines, and writing text or raw bytes to a file picked in a save dialog.
 * Save7CItemsList and SaveBCItemsList build one line per entry in the same layout and pass the
 * list to SavePropertiesToCSV, which writes nothing unless the user confirms the dialog. The file
 * also declares a 64-bit local descriptor record read from a byte array and a list view item that
 * carries an email attachment.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using OSTRepairWizard;

namespace OSTRepairWizard
{
    /// <summary>This structure reads Local Descriptor Items</summary>
    public struct _64Bit_LocalDescriptorItem
    {
        public long offsetItemIdentifier;
        public long subItemIdentifier;

        /// <summary>Constructor</summary>
        public _64Bit_LocalDescriptorItem(byte[] array)
        {
            // The array must hold at least 24 bytes. Its first 8 bytes are skipped, and the two
            // identifiers are read from offsets 8 and 16.
            this.offsetItemIdentifier = BitConverter.ToInt64(array, 8);
            this.subItemIdentifier = BitConverter.ToInt64(array, 16);
        }
    }

    public class PSTRepairSaveByteArrayToFile
    {
        /// <summary>
        /// Looks up the lost items that are missing from the listed items and present in the table blocks
        /// </summary>
        /// <param name="listItems">List of keys for lookup</param>
        /// <param name="lostItems">Items to check against the listed items</param>
        /// <param name="pstTableBlocks">Table blocks of the PST Tree</param>
        public static void CompareSortedDictionarys(SortedDictionary<long, _64Bit_OffsetItem> listItems, SortedDictionary<long, _64Bit_OffsetItem> lostItems, SortedDictionary<long, PSTRepairTableBlocks> pstTableBlocks)
        {
            List<long> lostKeys = new List<long>(lostItems.Keys);
            List<long> distinctKeys = new List<long>(listItems.Keys);
            List<long> lostEdits = new List<long>();

            // The first pass keeps each lost key that matches no listed key, using a linear scan.
            // For example, lost keys 5, 7 and 9 checked against a listed key of 7 leave 5 and 9.
            for (int i = 0; i < lostKeys.Count; i++)
            {
                bool isFound = false;
                for (int j = 0; j < distinctKeys.Count; j++)
                {
                    if (lostKeys[i] == distinctKeys[j])
                    {
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    lostEdits.Add(lostKeys[i]);
                }
            }

            List<long> indexToDisplay = new List<long>();
            List<long> pstTableKeys = new List<long>(pstTableBlocks.Keys);

            // The second pass collects into indexToDisplay the unmatched keys that are also table
            // block keys. None of the arguments are changed.
            for (int i = 0; i < lostEdits.Count; i++)
            {
                for (int j = 0; j < pstTableKeys.Count; j++)
                {
                    if (pstTableKeys[j] == lostEdits[i])
                    {
                        PSTRepairTableBlocks tablePair = new PSTRepairTableBlocks();

                        if (pstTableBlocks.TryGetValue(pstTableKeys[j], out tablePair))
                        {
                            indexToDisplay.Add(lostEdits[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the 7C table items as CSV
        /// </summary>
        /// <param name="tableItems"></param>
        public static void Save7CItemsList(SortedDictionary<int, _BC_LeafTableEntries> tableItems)
        {
            List<string> strList = new List<string>();
            string del = Constants.del;

            // Keys are copied in ascending order, so the output lines follow the entry keys.
            List<int> keys = new List<int>(tableItems.Keys);

            for (int i = 0; i < keys.Count; i++)
            {
                _BC_LeafTableEntries sub = new _BC_LeafTableEntries();

                if (tableItems.TryGetValue(keys[i], out sub))
                {

                    long value = 0;

                    if (sub.tableData != null)
                    {
                        // Any non-empty data first takes its low 4 bytes, data of 1 to 3 bytes
                        // padded with zeros; 8-byte data is then reread as a 64-bit value and other
                        // lengths keep the 32-bit one.
                        if (sub.tableData.Length > 0)
                        {
                            value = BitConverter.ToInt32(sub.tableData.Concat(new byte[4]).ToArray(), 0);
                        }

                        if (sub.tableData.Length == 4)
                        {
                            value = BitConverter.ToInt32(sub.tableData, 0);
                        }
                        else if (sub.tableData.Length == 8)
                        {
                            value = BitConverter.ToInt64(sub.tableData, 0);
                        }
                    }

                    // Each line joins the external flag, data type, entry value, identifier and
                    // derived value with Constants.del. A null or empty tableData gives a value of
                    // 0.
                    strList.Add(sub.externalFlag + del + sub.itemDataType + del + sub.itemEntryValue + del + sub.itemIdentifier + del + value);
                }
            }

            PSTRepairSaveByteArrayToFile.SavePropertiesToCSV(strList);
        }

        /// <summary>
        /// Saves the BC table items of an email as CSV
        /// </summary>
        /// <param name="emailObj"></param>
        public static void SaveBCItemsList(PSTRepairEmailStructure emailObj)
        {
            List<string> strList = new List<string>();
            string del = Constants.del;

            // Walks the email's bcTableItems in ascending key order and builds lines in the same
            // layout as Save7CItemsList.
            List<int> keys = new List<int>(emailObj.bcTableItems.Keys);

            for (int i = 0; i < keys.Count; i++)
            {
                _BC_LeafTableEntries sub = new _BC_LeafTableEntries();

                if (emailObj.bcTableItems.TryGetValue(keys[i], out sub))
                {

                    long value = 0;

                    if (sub.tableData != null)
                    {
                        // For example, data 01 02 is padded to 01 02 00 00 00 00 and reads as 513.
                        // Eight bytes of data are reread as one 64-bit value.
                        if (sub.tableData.Length > 0)
                        {
                            value = BitConverter.ToInt32(sub.tableData.Concat(new byte[4]).ToArray(), 0);
                        }

                        if (sub.tableData.Length == 4)
                        {
                            value = BitConverter.ToInt32(sub.tableData, 0);
                        }
                        else if (sub.tableData.Length == 8)
                        {
                            value = BitConverter.ToInt64(sub.tableData, 0);
                        }
                    }

                    strList.Add(sub.externalFlag + del + sub.itemDataType + del + sub.itemEntryValue + del + sub.itemIdentifier + del + value);
                }
            }

            PSTRepairSaveByteArrayToFile.SavePropertiesToCSV(strList);
        }

        /// <summary>
        /// Comparing two lists
        /// </summary>
        /// <param name="tableList">Table items</param>
        /// <param name="descList">Desc Items</param>
        /// <returns>List of long</returns>
        public static List<long> CompareLists(List<long> tableList, List<long> descList)
        {
            List<long> returnList = new List<long>();

            // Keeps tableList's order and duplicates and drops any value found in descList: [1, 2,
            // 2, 3] against [2] gives [1, 3]. Contains scans all of descList for each item.
            for (int i = 0; i < tableList.Count; i++)
            {
                if (!descList.Contains(tableList[i]))
                {
                    returnList.Add(tableList[i]);
                }
            }

            return returnList;
        }

        public static void SavePropertiesToCSV(List<string> list)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            TextWriter tw;

            // Cancelling the dialog writes nothing. A confirmed name is created, or overwritten
            // because of FileMode.Create.
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                tw = new StreamWriter(File.Open(sfd.FileName, FileMode.Create, FileAccess.ReadWrite));

                for (int i = 0; i < list.Count; i++)
                {
                    // Writes one string per line, each ended by the writer's line terminator.
                    tw.WriteLine(list[i]);
                }
                tw.Flush();
                tw.Close();
            }
        }

        public static void SaveToFile(byte[] array)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // The bytes go to the chosen file unchanged and replace any earlier contents.
                FileStream objfilestream = File.Open(sfd.FileName, FileMode.Create, FileAccess.ReadWrite);
                objfilestream.Write(array, 0, array.Length);
                objfilestream.Flush();
                objfilestream.Close();
            }
        }

        public static void SaveToFile(string emailText)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                TextWriter tw = new StreamWriter(File.Open(sfd.FileName, FileMode.Create, FileAccess.ReadWrite));
                // The text is written as it is, with no line break added.
                tw.Write(emailText);
                tw.Flush();
                tw.Close();
            }
        }
    }

    /// <summary>
    /// Custom attachment item
    /// </summary>
    public class PSTRepairCustomAttachmentItem : ListViewItem
    {
        /// <summary>
        /// The constructor does not set this field, so it stays null until it is assigned.
        /// </summary>
        public PSTRepairEmailAttachments emailAttachment;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Filename</param>
        public PSTRepairCustomAttachmentItem(string name)
            : base(name)
        {
            // The base constructor sets the item's text to name. Name, the item's key within a
            // ListView item collection, is always set to "Custom".
            this.Name = "Custom";
        }
    }
}
