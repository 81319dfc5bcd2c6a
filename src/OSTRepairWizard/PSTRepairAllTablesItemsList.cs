/*
 * Extends PSTRepairReadTable, whose inherited state (arrayObj, b5Header, tableHeader,
 * tablePropertiesStart, tablePropertiesEnd, tableItems) supplies the block bytes and the bounds
 * this class walks. Get_7C_ItemsList reads the 8-byte column descriptors again for each row and
 * returns them keyed by row index and then by entry type. Get_BC_ItemsList reads 8-byte property
 * entries in sequence and, for references inside the block, copies the referenced bytes out, using
 * tableItems to find where they end. Both methods move arrayObj.Position, swallow every exception
 * and return what they collected, possibly nothing.
 */
using System;
using System.Collections.Generic;

namespace OSTRepairWizard
{
    /// <summary>
    /// The Table object contains two types of entries at specific identifier B5 header that we have used in our software are:
    /// (7C)- These are the table properties entries which are used to get the tablesize,valueoffset and values which helps in getting
    ///         the items of the table.
    /// (BC)- These are the table items entries which is used to get the Identifiers , type and values of the items
    /// </summary>
    public class PSTRepairAllTablesItemsList : PSTRepairReadTable
    {
        /// <summary>
        /// Only one of the two offset items is assigned, by whichever constructor runs; the other
        /// keeps its default value.
        /// </summary>
        PSTRepairReader pstObj;
        _32Bit_OffsetItem _32offsetItem;
        _64Bit_OffsetItem _64offsetItem;

        /// <summary>
        /// For 32-bit tables the base class receives the reader and offset item first, then both
        /// are also kept here.
        /// </summary>
        public PSTRepairAllTablesItemsList(PSTRepairReader pstObj, _32Bit_OffsetItem _32offsetItem)
            : base(pstObj, _32offsetItem)
        {
            this.pstObj = pstObj;
            this._32offsetItem = _32offsetItem;

        }

        /// <summary>
        /// For 64-bit tables the reader is passed by ref through to the base constructor.
        /// </summary>
        public PSTRepairAllTablesItemsList(ref PSTRepairReader pstObj, _64Bit_OffsetItem _64offsetItem)
            : base(ref   pstObj, _64offsetItem)
        {
            this.pstObj = pstObj;
            this._64offsetItem = _64offsetItem;

        }


        /// <summary>
        /// Returns rows keyed by row index, each a map from entry type to the column descriptor
        /// read for it; the result is empty when arrayObj is null or both header sizes are zero.
        /// </summary>
        public SortedDictionary<int, SortedDictionary<int, _7C_EntryDefinition>> Get_7C_ItemsList()
        {
            SortedDictionary<int, SortedDictionary<int, _7C_EntryDefinition>> allRows = new SortedDictionary<int, SortedDictionary<int, _7C_EntryDefinition>>();

            try
            {
                if (arrayObj != null)
                {
                    // Bytes per row, e.g. identifier size 2 plus value size 14 gives 16.
                    int tableRow = b5Header.tableEntryIdentifierSize + b5Header.tableEntryValueSize;

                    // The 22-byte skip changes the inherited field itself, so it stays applied for
                    // any later use of tablePropertiesStart on this object.
                    tablePropertiesStart += 22;

                    arrayObj.Position = tablePropertiesStart;
                    if ((b5Header.tableEntryIdentifierSize + b5Header.tableEntryValueSize) != 0)
                    {
                        // Each descriptor is 8 bytes (three Int16 fields and two single bytes), so
                        // 40 bytes between start and end give 5 columns.
                        int itemsCount = (int)(tablePropertiesEnd - tablePropertiesStart) / 8;       //dividing total bytes into (6+2) 8 bytes blocks that is total items in a row of table

                        // The row data bounds are two Int16 values stored 2 and 4 bytes past this
                        // position, which comes from the header reference shifted right by 4.
                        int offsetForValueStart = tableHeader.tableSize + (b5Header.tableEntriesReference >> 4) + 2;

                        int valueOffsetStart = BitConverter.ToInt16(arrayObj.ReadBytes(2, offsetForValueStart), 0);
                        int valueOffsetEnd = BitConverter.ToInt16(arrayObj.ReadBytes(2, offsetForValueStart + 2), 0);

                        // E.g. start 0x100, end 0x140 and a 16-byte row give 4 rows; a span of
                        // zero or less gives no rows.
                        int valueItemCount = (valueOffsetEnd - valueOffsetStart) / tableRow;

                        for (int i = 0; i < valueItemCount; i++)
                        {
                            // Rewinding means the same column descriptors are read again for every
                            // row.
                            arrayObj.Position = tablePropertiesStart;

                            SortedDictionary<int, _7C_EntryDefinition> itemsEntryDefinitionDictionary = new SortedDictionary<int, _7C_EntryDefinition>();  //it fetches the row entries that has all 8 bytes every row

                            for (int j = 0; j < itemsCount; j++)
                            {
                                _7C_EntryDefinition entryDef = new _7C_EntryDefinition();

                                ConvertTo7CEntryDefinition(ref entryDef, arrayObj);

                                int valuesArrayEntryOffset = entryDef.valuesArrayEntryOffset;

                                //Reading the row value starting at 'valueOffsetStart'
                                entryDef.tableData = new byte[entryDef.valuesArrayEntrySize];

                                // Row i begins i row-lengths past the start, e.g. row 2 of 16-byte
                                // rows is at start + 32; 4 bytes are read from there.
                                int ValueOffset = valueOffsetStart + (i * tableRow);
                                entryDef.tableData = arrayObj.ReadBytes(4, ValueOffset );

                                if (entryDef.tableData != null)
                                {
                                    // Replaces the descriptor's own offset with the Int32 read
                                    // from the row data whenever the read returned bytes.
                                    valuesArrayEntryOffset = BitConverter.ToInt32(entryDef.tableData, 0);
                                }

                                // A value past the end of the block array marks the entry as
                                // stored outside this block.
                                if(valuesArrayEntryOffset > arrayObj.array.Length)
                                {
                                    entryDef.externalFlag = true;
                                }

                                // When two descriptors share an entry type, the first one read is
                                // kept.
                                if (!itemsEntryDefinitionDictionary.ContainsKey((int)entryDef.itemEntryType))
                                {
                                    itemsEntryDefinitionDictionary.Add((int)entryDef.itemEntryType, entryDef);
                                }
                            }

                            allRows.Add(i, itemsEntryDefinitionDictionary);
                        }
                    }
                }
            }
            catch
            {

            }

            // Exceptions are swallowed above, so a failure partway through returns the rows
            // finished before it.
            return allRows;
        }

        /// <summary>
        /// This function will return a dictionary that contains the offset and entrytype with table value and size
        /// </summary>
        public SortedDictionary<int, _BC_LeafTableEntries> Get_BC_ItemsList()
        {
            SortedDictionary<int, _BC_LeafTableEntries> bc_Dictionary = new SortedDictionary<int, _BC_LeafTableEntries>();    //Dictionary type that contains BCL attributes(itemidentifier) with its BCL local descriptors
                                                                                                                              //kEY -> BCL Key                Table Leaf Entries
                                                                                                                              //int -> _BC_LeafTableEntries
            try
            {
                if (arrayObj != null)
                {
                    long numberOfRow = 0;

                    if ((b5Header.tableEntryValueSize + b5Header.tableEntryIdentifierSize) != 0)
                    {
                        // Rows are the byte span divided by the header's entry width, e.g. 64
                        // bytes with widths 2 and 6 give 8 rows.
                        numberOfRow = (tablePropertiesEnd - tablePropertiesStart) / (b5Header.tableEntryValueSize + b5Header.tableEntryIdentifierSize);
                    }

                    // Entries are read one after another from here; the helper used below restores
                    // this position after its jump.
                    arrayObj.Position = tablePropertiesStart;

                    for (int i = 0; i < numberOfRow; i++)
                    {
                        _BC_LeafTableEntries _BC_Leaf_Entires = new _BC_LeafTableEntries();
                        int start = 0;
                        int end = 0;

                        ConvertToBCLeafTableEntry(ref _BC_Leaf_Entires, arrayObj);

                        // Entries whose value is zero or negative are dropped and never reach the
                        // dictionary.
                        if (_BC_Leaf_Entires.itemEntryValue > 0)
                        {
                            // Low four bits of zero mark the value as a reference inside this
                            // block; its upper bits, shifted right by 4, locate the start slot.
                            if ((_BC_Leaf_Entires.itemEntryValue & 0xF) == 0)
                            {
                                // E.g. value 0x40 gives tableSize + 4 + 2.
                                long valueOffset = tableHeader.tableSize + (_BC_Leaf_Entires.itemEntryValue >> 4) + 2;

                                // The 2-byte start read must fit inside the array.
                                if (valueOffset + 2 <= arrayObj.array.Length)
                                {
                                    start = Get_B5_TableEntryItemsStart(arrayObj, valueOffset);

                                    if (start >= 0)
                                    {
                                        // end becomes the first tableItems value greater than
                                        // start, in list order; e.g. start 0x30 with items 0x20,
                                        // 0x30, 0x48 gives end 0x48.
                                        for (int j = 0; j < tableItems.Count; j++)
                                        {
                                            if (start >= tableItems[j])
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                end = tableItems[j];
                                                break;
                                            }

                                        }

                                        // With no larger item, end stays 0 and tableData is left
                                        // unset.
                                        if (end > 0)
                                        {
                                            // For the example above this copies 0x18 = 24 bytes.
                                            _BC_Leaf_Entires.tableData = new byte[end - start];

                                            Buffer.BlockCopy(arrayObj.array, start, _BC_Leaf_Entires.tableData, 0, _BC_Leaf_Entires.tableData.Length);
                                        }
                                    }
                                }
                            }

                            // A value that is no in-block reference and points beyond this
                            // block is held elsewhere.
                            else if (_BC_Leaf_Entires.itemEntryValue > arrayObj.array.Length)
                            {
                                _BC_Leaf_Entires.externalFlag = true;
                            }

                            // The first entry seen for an identifier wins.
                            if (!bc_Dictionary.ContainsKey(_BC_Leaf_Entires.itemIdentifier))
                            {
                                bc_Dictionary.Add(_BC_Leaf_Entires.itemIdentifier, _BC_Leaf_Entires);
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return bc_Dictionary;
        }

        /// <summary>
        /// Consumes 8 bytes from the current position in field order, which lets callers step
        /// through consecutive descriptors.
        /// </summary>
        private void ConvertTo7CEntryDefinition(ref _7C_EntryDefinition returnObj, PSTRepairArrayManipulation arrayObj)
        {
            returnObj.itemEntryValueType = BitConverter.ToInt16(arrayObj.ReadBytes(2), 0);
            returnObj.itemEntryType = BitConverter.ToInt16(arrayObj.ReadBytes(2), 0);
            returnObj.valuesArrayEntryOffset = BitConverter.ToInt16(arrayObj.ReadBytes(2), 0);
            returnObj.valuesArrayEntrySize = arrayObj.ReadByte(true);
            returnObj.valuesArrayEntryNumber = arrayObj.ReadByte(true);
        }

        private void ConvertToBCLeafTableEntry(ref _BC_LeafTableEntries returnObj, PSTRepairArrayManipulation arrayObj)
        {
            // The upper two bytes stay zero, so each 2-byte field is widened to Int32 without sign
            // extension; the second copy overwrites only the low half.
            byte[] tempBuffer = new byte[4];
            arrayObj.ReadBytes(2).CopyTo(tempBuffer, 0);
            returnObj.itemIdentifier = BitConverter.ToInt32(tempBuffer, 0);
            arrayObj.ReadBytes(2).CopyTo(tempBuffer, 0);
            returnObj.itemDataType = BitConverter.ToInt32(tempBuffer, 0);
            // The value is 4 bytes, so each call advances 8 bytes in total.
            returnObj.itemEntryValue = BitConverter.ToInt32(arrayObj.ReadBytes(4), 0);
        }


        /// <summary>
        /// Used to find the start position of the metavalue hnoff
        /// </summary>
        /// <param name="arrayObj">array manipulation obj</param>
        /// <param name="offset"></param>
        /// <returns>Returns the value of the METAVALUE start position or in our case called as VALUEOFFSETSTART</returns>
        private int Get_B5_TableEntryItemsStart(PSTRepairArrayManipulation arrayObj, long offset)
        {
            // Saving and restoring the position lets Get_BC_ItemsList keep reading its entries in
            // sequence after this jump.
            long currentPostion = arrayObj.Position;

            arrayObj.Position = offset;

            int returnValue = BitConverter.ToInt16(arrayObj.ReadBytes(2), 0);

            arrayObj.Position = currentPostion;

            return returnValue;
        }

    }
}
