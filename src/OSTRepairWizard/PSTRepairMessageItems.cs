using System;
using System.Collections.Generic;

namespace OSTRepairWizard
{
    /// <summary>
    /// Reads the messages of one folder (or of a list of table blocks found without a folder) into
    /// PSTRepairEmailStructure items: each message's property table (BC) and the identifier of its
    /// local descriptors.
    /// </summary>
    public class PSTRepairMessageItems
    {
        /// <summary>
        /// Message store descriptor; its display name names the whole file.
        /// </summary>
        private const int msgStoreIdentifier = 0x21;
        private const int displayNameIdentifier = 0x3001;
        private const int messageClassIdentifier = 0x1A;
        /// <summary>
        /// Descriptors from this identifier up are messages; below it are folders and internal
        /// items.
        /// </summary>
        private const int firstMessageIdentifier = 0x100000;

        public PSTRepairReader PstObj;
        private PSTRepairTreeItem treeItem;
        private List<PSTRepairEmailStructure> emailItems;

        public PSTRepairMessageItems(ref PSTRepairReader pstObj)
        {
            PstObj = pstObj;
        }

        /// <summary>
        /// The folder's messages are read on first use of EmailItems.
        /// </summary>
        public PSTRepairMessageItems(ref PSTRepairReader pstObj, PSTRepairTreeItem treeItem)
        {
            PstObj = pstObj;
            this.treeItem = treeItem;
        }

        /// <summary>
        /// The messages read; null until something was read.
        /// </summary>
        public List<PSTRepairEmailStructure> EmailItems
        {
            get
            {
                if (emailItems == null && treeItem != null)
                {
                    // An Identifier of 0 marks an item built from a list of table blocks.
                    if (treeItem.Identifier == 0)
                    {
                        if (treeItem.LostEmailIdentifiers != null)
                            ReadEmailItems(treeItem.LostEmailIdentifiers);
                    }
                    else
                    {
                        ReadEmailItems((int)treeItem.Identifier);
                    }
                }
                return emailItems;
            }
        }

        /// <summary>
        /// Reads the messages whose descriptors have the folder as parent. Messages whose table
        /// cannot be read are left out.
        /// </summary>
        /// <param name="folderIdentifier">Descriptor identifier of the folder</param>
        public void ReadEmailItems(int folderIdentifier)
        {
            emailItems = new List<PSTRepairEmailStructure>();
            try
            {
                if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    SortedDictionary<long, _64Bit_DescriptorItem> descriptors;
                    if (PstObj._64Bit_DescriptorItems.TryGetValue(folderIdentifier, out descriptors))
                    {
                        foreach (_64Bit_DescriptorItem item in descriptors.Values)
                        {
                            if (item.identifier >= firstMessageIdentifier && item.identifier != folderIdentifier)
                            {
                                AddEmailItem(item.offsetItemIdentifier, item.localDescriptorsOffsetIndex);
                            }
                        }
                    }
                }
                else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                {
                    SortedDictionary<int, _32Bit_DescriptorItem> descriptors;
                    if (PstObj._32Bit_DescriptorItems.TryGetValue(folderIdentifier, out descriptors))
                    {
                        foreach (_32Bit_DescriptorItem item in descriptors.Values)
                        {
                            if (item.identifier >= firstMessageIdentifier && item.identifier != folderIdentifier)
                            {
                                AddEmailItem(item.offsetItemIdentifier, item.localDescriptorsOffsetIndex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Constants.ShowExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Reads the messages held in the given table blocks. The local descriptors are those of
        /// the descriptor that points at the block, if any.
        /// </summary>
        /// <param name="identifiers">Table block identifiers</param>
        public void ReadEmailItems(List<long> identifiers)
        {
            emailItems = new List<PSTRepairEmailStructure>();
            try
            {
                Dictionary<long, long> localDescriptors = new Dictionary<long, long>();
                if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    foreach (SortedDictionary<long, _64Bit_DescriptorItem> descriptors in PstObj._64Bit_DescriptorItems.Values)
                        foreach (_64Bit_DescriptorItem item in descriptors.Values)
                            localDescriptors[item.offsetItemIdentifier] = item.localDescriptorsOffsetIndex;
                }
                else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                {
                    foreach (SortedDictionary<int, _32Bit_DescriptorItem> descriptors in PstObj._32Bit_DescriptorItems.Values)
                        foreach (_32Bit_DescriptorItem item in descriptors.Values)
                            localDescriptors[item.offsetItemIdentifier] = item.localDescriptorsOffsetIndex;
                }

                for (int i = 0; i < identifiers.Count; i++)
                {
                    long localDescIdentifier = 0;
                    localDescriptors.TryGetValue(identifiers[i], out localDescIdentifier);
                    AddEmailItem(identifiers[i], localDescIdentifier);
                }
            }
            catch (Exception ex)
            {
                Constants.ShowExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Reads the property table held in one table block and adds it as a message.
        /// </summary>
        private void AddEmailItem(long offsetItemIdentifier, long localDescIdentifier)
        {
            // Table blocks are keyed by the even identifier.
            if (offsetItemIdentifier % 2 != 0)
                offsetItemIdentifier -= 1;

            SortedDictionary<int, _BC_LeafTableEntries> bcTableItems = null;
            if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
            {
                _64Bit_OffsetItem offsetItem = PstObj.Get64BitOffsetItem(offsetItemIdentifier);
                if (offsetItem.identifier > 0)
                    bcTableItems = new PSTRepairAllTablesItemsList(ref PstObj, offsetItem).Get_BC_ItemsList();
            }
            else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
            {
                _32Bit_OffsetItem offsetItem = PstObj.Get32BitOffsetItem(offsetItemIdentifier);
                if (offsetItem.identifier > 0)
                    bcTableItems = new PSTRepairAllTablesItemsList(PstObj, offsetItem).Get_BC_ItemsList();
            }

            if (bcTableItems != null && bcTableItems.Count > 0)
            {
                PSTRepairEmailStructure emailStruct = new PSTRepairEmailStructure();
                emailStruct.bcTableItems = bcTableItems;
                emailStruct.localDescIdentifier = localDescIdentifier;
                emailItems.Add(emailStruct);
            }
        }

        /// <summary>
        /// Item kind from the message class (0x1A); None when the class is missing. Classes that
        /// are no contact, appointment, task or journal entry are treated as email.
        /// </summary>
        public PSTRepairItemType GetPSTObjectType(PSTRepairEmailStructure emailStruct)
        {
            _BC_LeafTableEntries entry;
            if (emailStruct == null || emailStruct.bcTableItems == null ||
                !emailStruct.bcTableItems.TryGetValue(messageClassIdentifier, out entry))
            {
                return PSTRepairItemType.None;
            }

            string messageClass = PSTRepairTableItemName.GetTableItemName(entry.tableData, entry.itemDataType);
            if (string.IsNullOrEmpty(messageClass))
                return PSTRepairItemType.None;

            if (messageClass.StartsWith(Constants.messageClass_Contact, StringComparison.OrdinalIgnoreCase) ||
                messageClass.StartsWith(Constants.messageClass_Contact2, StringComparison.OrdinalIgnoreCase))
                return PSTRepairItemType.Contact;
            if (messageClass.StartsWith(Constants.messageClass_Appointment, StringComparison.OrdinalIgnoreCase))
                return PSTRepairItemType.Appointment;
            if (messageClass.StartsWith(Constants.messageClass_Task, StringComparison.OrdinalIgnoreCase))
                return PSTRepairItemType.Task;
            if (messageClass.StartsWith(Constants.messageClass_Activity, StringComparison.OrdinalIgnoreCase))
                return PSTRepairItemType.Activity;
            return PSTRepairItemType.Email;
        }

        /// <summary>
        /// The kind most of the read messages have (the first one met on a tie); None when nothing
        /// was read.
        /// </summary>
        public PSTRepairItemType GetPSTAllObjectType()
        {
            PSTRepairItemType result = PSTRepairItemType.None;
            List<PSTRepairEmailStructure> items = EmailItems;
            if (items == null)
                return result;

            Dictionary<PSTRepairItemType, int> counts = new Dictionary<PSTRepairItemType, int>();
            int best = 0;
            for (int i = 0; i < items.Count; i++)
            {
                PSTRepairItemType type = GetPSTObjectType(items[i]);
                int count;
                counts.TryGetValue(type, out count);
                counts[type] = ++count;
                if (count > best)
                {
                    best = count;
                    result = type;
                }
            }
            return result;
        }

        /// <summary>
        /// Display name of the message store, "" when it cannot be read.
        /// </summary>
        public string GetMessageItemName()
        {
            try
            {
                SortedDictionary<int, _BC_LeafTableEntries> storeItems = new PSTRepairTreeItem(ref PstObj).GetFolderItems(ref PstObj, msgStoreIdentifier);
                _BC_LeafTableEntries entry;
                if (storeItems != null && storeItems.TryGetValue(displayNameIdentifier, out entry))
                {
                    string name = PSTRepairTableItemName.GetTableItemName(entry.tableData, entry.itemDataType);
                    if (name != null)
                        return name;
                }
            }
            catch (Exception ex)
            {
                Constants.ShowExceptionMessage(ex);
            }
            return "";
        }

        /// <summary>
        /// Number of messages under the folder, counted as PSTRepairTreeItem counts them.
        /// </summary>
        public int NumberofMessages(int folderIdentifier)
        {
            PSTRepairTreeItem folder = new PSTRepairTreeItem(ref PstObj, folderIdentifier);
            folder.GetEmailItems(ref PstObj);
            return folder.MessageCount;
        }
    }
}
