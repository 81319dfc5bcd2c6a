/*
 * Reads one attachment's properties from its own table, bcTableItems, and resolves values stored
 * outside that table through the owning PSTRepairEmailItemsReader. The body under identifier
 * 0x3701 is either held inline in tableData or, when externalFlag is set, found by looking up
 * itemEntryValue in the local descriptor set named by localDescIdentifier and reading the
 * referenced block with GetPSTData. GetAttachmentData and GetAttachmentSize share this resolution,
 * so localDescIdentifier must be set before either is called for an external body. File names come
 * from three identifiers tried in order.
 */
using System.Collections.Generic;

namespace OSTRepairWizard
{
    public class PSTRepairEmailAttachments
    {
        /// <summary>
        /// Property table of this attachment, keyed by identifier; the constructor keeps the
        /// caller's dictionary reference.
        /// </summary>
        SortedDictionary<int, _BC_LeafTableEntries> bcTableItems = null;
        /// <summary>
        /// Used for FindLocalDescriptorItem and, through msgObj.PstObj, for reading external data
        /// blocks.
        /// </summary>
        PSTRepairEmailItemsReader emailObj = null;
        /// <summary>The attachment's own local descriptor set, where its external values are.</summary>
        public long localDescIdentifier;

        public PSTRepairEmailAttachments(PSTRepairEmailItemsReader emailItem, SortedDictionary<int, _BC_LeafTableEntries> tableItems)
        {
            bcTableItems = tableItems;
            emailObj = emailItem;
        }

        public byte[] GetAttachmentData()
        {
            try
            {
                int identifier = 0x3701;
                byte[] arrData = null;

                _BC_LeafTableEntries values = new _BC_LeafTableEntries();
                // For an inline body tableData is returned directly; null tableData falls through
                // to the final return and gives null.
                if (bcTableItems.TryGetValue(identifier, out values))
                {
                    if (values.externalFlag == false)
                    {
                        if (values.tableData != null)
                        {
                            return values.tableData;
                        }
                    }
                    else
                    {
                        // The descriptor layout depends on PSTRepairReader.PstType, so the two
                        // branches differ only in the struct type passed to
                        // FindLocalDescriptorItem; itemEntryValue is the item sought within the
                        // descriptor set.
                        if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                        {
                            _64Bit_LocalDescriptorItem lstLocalDescInfo = new _64Bit_LocalDescriptorItem();
                            if (emailObj.FindLocalDescriptorItem(localDescIdentifier, values.itemEntryValue, out lstLocalDescInfo))
                            {
                                // A zero offsetItemIdentifier is treated as no data block, leaving
                                // the result null.
                                if (lstLocalDescInfo.offsetItemIdentifier != 0)
                                {
                                    arrData = emailObj.msgObj.PstObj.GetPSTData(lstLocalDescInfo.offsetItemIdentifier);
                                    return arrData;
                                }
                            }
                        }
                        else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                        {
                            _32Bit_LocalDescriptorItem lstLocalDescInfo = new _32Bit_LocalDescriptorItem();
                            if (emailObj.FindLocalDescriptorItem(localDescIdentifier, values.itemEntryValue, out lstLocalDescInfo))
                            {
                                if (lstLocalDescInfo.offsetItemIdentifier != 0)
                                {
                                    arrData = emailObj.msgObj.PstObj.GetPSTData(lstLocalDescInfo.offsetItemIdentifier);
                                    return arrData;
                                }
                            }
                        }
                    }
                }

                // Reached with null whenever no branch produced data, e.g. a missing 0x3701 entry
                // or a PstType that is neither SixtyFour nor ThirtyTwo.
                return arrData;
            }
            catch
            {
                // Any exception, including one from FindLocalDescriptorItem or GetPSTData, also
                // gives null.
                return null;
            }
        }

        public string GetAttachmentFileName()
        {
            try
            {
                // Tries 0x3707, then 0x3704, then 0x3001, keeping the first non-empty result of
                // GetFileName.
                string fileName = "";
                fileName = GetFileName(0x3707);
                if(string.IsNullOrEmpty(fileName))
                {
                    fileName = GetFileName(0x3704);
                }

                if(string.IsNullOrEmpty(fileName))
                {
                    fileName = GetFileName(0x3001);
                }
                // GetFileName has already applied Constants.FormatFileName to the chosen name, and
                // it is applied once more here.
                fileName = Constants.FormatFileName(fileName);

                return fileName;
            }
            catch
            {}

            // Only an exception reaches this null; when no identifier yields a name, the result is
            // whatever FormatFileName returns for the last, empty candidate.
            return null;
        }

        /// <summary>
        /// Follows the same path as GetAttachmentData but returns a byte count: the inline array
        /// length, or the length of the external block, which is read in full just to measure it.
        /// Missing data, a zero offset and exceptions all give 0.
        /// </summary>
        public long GetAttachmentSize()
        {
            try
            {
                int identifier = 0x3701;

                _BC_LeafTableEntries values = new _BC_LeafTableEntries();
                if (bcTableItems.TryGetValue(identifier, out values))
                {
                    if (values.externalFlag == false)
                    {
                        if (values.tableData != null)
                        {
                            return values.tableData.Length;
                        }
                    }
                    else
                    {
                        if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                        {
                            _64Bit_LocalDescriptorItem lstLocalDescInfo = new _64Bit_LocalDescriptorItem();
                            if (emailObj.FindLocalDescriptorItem(localDescIdentifier, values.itemEntryValue, out lstLocalDescInfo))
                            {
                                if (lstLocalDescInfo.offsetItemIdentifier != 0)
                                {
                                    byte[] arrData = emailObj.msgObj.PstObj.GetPSTData(lstLocalDescInfo.offsetItemIdentifier);
                                    return arrData.Length;
                                }
                            }
                        }
                        else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                        {
                            _32Bit_LocalDescriptorItem lstLocalDescInfo = new _32Bit_LocalDescriptorItem();
                            if (emailObj.FindLocalDescriptorItem(localDescIdentifier, values.itemEntryValue, out lstLocalDescInfo))
                            {
                                if (lstLocalDescInfo.offsetItemIdentifier != 0)
                                {
                                    byte[] arrData = emailObj.msgObj.PstObj.GetPSTData(lstLocalDescInfo.offsetItemIdentifier);
                                    return arrData.Length;
                                }
                            }
                        }
                    }
                }
            }
            catch {}

            return 0;
        }

        /// <summary>
        /// A missing entry leaves "" and any decoding exception is swallowed, but the
        /// FormatFileName call sits outside the try, so an exception from it reaches the caller;
        /// GetAttachmentFileName catches it and returns null.
        /// </summary>
        public string GetFileName(int identifier)
        {
            string tableValue = "";

            try
            {
                _BC_LeafTableEntries values = new _BC_LeafTableEntries();
                if (bcTableItems.TryGetValue(identifier, out values))
                {
                    tableValue = PSTRepairTableItemName.GetTableItemName(values.tableData, values.itemDataType);
                }
            }
            catch {}

            tableValue = Constants.FormatFileName(tableValue);
            return tableValue;
        }
    }
}
