using System.Collections.Generic;

namespace OSTRepairWizard
{
    /// <summary>
    /// Sorts table blocks into emails, contacts, tasks and appointments by their message class,
    /// keeping each block's identifier.
    /// </summary>
    public class PSTRepairLostItemsFinder
    {
        public List<long> emailsIdentifiers;
        public List<long> contactsIdentifiers;
        public List<long> tasksIdentifiers;
        public List<long> appointmentIdentifiers;
        int emailCount = 0;
        int contactCount = 0;
        int taskCount = 0;
        int appointmentCount = 0;
        int tableItemsCount = 0;

        public PSTRepairLostItemsFinder()
        {
            emailCount = 0;
            contactCount = 0;
            taskCount = 0;
            appointmentCount = 0;
            tableItemsCount = 0;
            emailsIdentifiers = new List<long>();
            contactsIdentifiers = new List<long>();
            tasksIdentifiers = new List<long>();
            appointmentIdentifiers = new List<long>();
        }

        /// <summary>
        /// This function is used to fill the blockoffsets with information from tableblocks, used in 32bit PST/OST
        /// </summary>
        void ConvertTableBlockTo32BitOffsetItem(PSTRepairTableBlocks tableblock, ref _32Bit_OffsetItem offset, long key)
        {
            // Casts truncate: offsets past int range and sizes past short range wrap, so huge
            // blocks get wrong values.
            offset.dataOffset = (int)tableblock.startOffset;
            offset.identifier = (int)key;
            offset.size = (short)tableblock.dataSize;
        }
        /// <summary>
        /// This function is used to fill the blockoffsets with information from tableblocks, used in 64bit PST/OST
        /// </summary>
        void ConvertTableBlockTo64BitOffsetItem(PSTRepairTableBlocks tableblock, ref _64Bit_OffsetItem offset, long key)
        {
            offset.dataOffset = tableblock.startOffset;
            offset.identifier = (int)key;
            offset.size = (short)tableblock.dataSize;
        }
        /// <summary>
        /// This function Gets the value of Num_Rows from Header to count the Items in the Tables
        /// </summary>
        /// <param name="pstObj">PST object is used to fetch the array</param>
        public void PSTTableItemCounting(PSTRepairReader pstObj)
        {
            PSTRepairTableBlocks tableblock = new PSTRepairTableBlocks();

            // Keys are snapshotted first; the loop bound uses the live Count, so the dictionary
            // must not change while this runs.
            var keyList = new List<long>(pstObj.PstTableBlocks.Keys);

            for (int i = 0; i < pstObj.PstTableBlocks.Count; i++)
            {
                //Retrieves the Table Blocks for Searching the Items whether they are Email, Contacts,Task or appointment
                if (pstObj.PstTableBlocks.TryGetValue(keyList[i], out tableblock))
                {
                    IterateOfBlocks(pstObj, tableblock, keyList[i]);
                }
            }
        }

        void IterateOfBlocks(PSTRepairReader pstObj, PSTRepairTableBlocks tableblock, long key)
        {
            PSTRepairAllTablesItemsList allItemsOfTable;

            if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
            {
                _64Bit_OffsetItem offset = new _64Bit_OffsetItem();
                ConvertTableBlockTo64BitOffsetItem(tableblock, ref offset, key);
                allItemsOfTable = new PSTRepairAllTablesItemsList(ref pstObj, offset);

                // The identifier passed on is the key cut to int by the conversion above.
                get_BC_Items(allItemsOfTable.Get_BC_ItemsList(), offset.identifier);          //Getting all the Items in Table B5 with Identifier 0X1F/0x0C or Email,Contact,Task,Appointment entries
            }
            else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
            {
                _32Bit_OffsetItem offset = new _32Bit_OffsetItem();
                ConvertTableBlockTo32BitOffsetItem(tableblock, ref offset, key);

                allItemsOfTable = new PSTRepairAllTablesItemsList(pstObj, offset);

                get_BC_Items(allItemsOfTable.Get_BC_ItemsList(), offset.identifier);          //Getting all the Items in Table B5 with Identifier 0X1F/0x0C or Email,Contact,Task,Appointment entries
            }
        }

        /// <summary>
        /// Blocks with no 0x1A entry, or a class matching none of the constants, are ignored
        /// without being counted.
        /// </summary>
        void get_BC_Items(SortedDictionary<int, _BC_LeafTableEntries> bc_Dictionary, long offsetIdentifier)
        {
            _BC_LeafTableEntries _BC_Item = new _BC_LeafTableEntries();

            if (bc_Dictionary.TryGetValue(0x1A, out _BC_Item))  //Message class property
            {
                PSTRepairTableItemName tableItem = new PSTRepairTableItemName();
                string messageClass;

                messageClass = PSTRepairTableItemName.GetTableItemName(_BC_Item.tableData, _BC_Item.itemDataType);

                // Each of email and contact has two accepted class strings; tasks and appointments
                // have one each.
                if (messageClass == Constants.messageClass_Email || messageClass == Constants.messageClass_Email2)
                {
                    emailsIdentifiers.Add(offsetIdentifier);
                    emailCount++;
                    tableItemsCount++;
                }
                else if (messageClass == Constants.messageClass_Contact || messageClass == Constants.messageClass_Contact2)
                {
                    contactsIdentifiers.Add(offsetIdentifier);
                    contactCount++;
                    tableItemsCount++;
                }
                else if (messageClass == Constants.messageClass_Task)
                {
                    tasksIdentifiers.Add(offsetIdentifier);
                    taskCount++;
                    tableItemsCount++;
                }
                else if (messageClass == Constants.messageClass_Appointment)
                {
                    appointmentIdentifiers.Add(offsetIdentifier);
                    appointmentCount++;
                    tableItemsCount++;
                }
            }
        }
    }
}
