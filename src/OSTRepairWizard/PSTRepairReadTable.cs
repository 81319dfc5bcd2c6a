/*
 * Parses one heap-on-node table block of the PST into its header, a list of 16-bit allocation
 * offsets, a B5 header and the byte range of the table's properties. Each constructor (one for
 * 64-bit offset items, one for 32-bit) looks up the block by identifier in the reader's
 * PstTableBlocks, reads its bytes through the static PSTRepairReader.Reader, and decrypts them
 * with ReturnUnEncryptedArray. If the bytes are array data, they are replaced by what
 * PSTRepairArrayReader assembles. The private helpers then read the header, classify the table
 * type, fill tableItems, read the B5 header and find the property range. Exceptions are swallowed,
 * so fields may be left partly set.
 */
using System.Collections.Generic;
using System;

namespace OSTRepairWizard
{
    /// <summary>
    /// Helpful in reading the Table (Heap-On-Node) structure of PST.
    /// </summary>
    public class PSTRepairReadTable
    {
        /// <summary>
        /// Collection of Table keys and values.
        /// </summary>
        public List<int> tableItems;
        /// <summary>
        /// Instance of 'PSTRepairTableHeader'.
        /// </summary>
        public PSTRepairTableHeader tableHeader;
        /// <summary>
        /// Start position of Table Properties.
        /// </summary>
        public long tablePropertiesStart;
        /// <summary>
        /// End position of Table Properties.
        /// </summary>
        public long tablePropertiesEnd;
        /// <summary>
        /// B5 header object
        /// </summary>
        public _B5_TableHeader b5Header;
        /// <summary>
        /// Determines the Table Type
        /// </summary>
        PSTRepairTableType tableType;
        /// <summary>
        /// Instance of 'PSTRepairArrayManipulation'
        /// </summary>
        public PSTRepairArrayManipulation arrayObj;
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="pstObj">Instance of 'PSTRepairReader'</param>
        /// <param name="offsetItem">Corresponding Offset item</param>
        public PSTRepairReadTable(ref PSTRepairReader pstObj, _64Bit_OffsetItem offsetItem)
        {
            // The empty catch below means a failed lookup, a short read or a null arrayObj just
            // ends construction; fields set up to that point keep their values, and tableItems
            // stays null if the failure happens before it is created.
            try
            {
                PSTRepairTableBlocks block = new PSTRepairTableBlocks();
                // TryGetValue always assigns its out parameter, so the freshly created block is
                // replaced by the default value when the identifier is not in PstTableBlocks.
                pstObj.PstTableBlocks.TryGetValue(offsetItem.identifier, out block);

                {
                    // Created before any reading, so a block with no usable offset still yields an
                    // empty list rather than null.
                    tableItems = new List<int>();

                    // A start offset of zero or less skips all reading, leaving tableItems empty
                    // and the other fields at their defaults.
                    if (block.startOffset > 0)
                    {
                        #region FILE_READ

                        // arrayObj is only assigned in one of the two read modes below; any other
                        // read type leaves it null and the check further down throws into the
                        // catch.
                        if (PSTRepairReader.Reader.readType == PSTRepairReadTypes.FileRead)
                        {
                            // Seeks the shared static reader to the block start and reads
                            // offsetItem.size bytes, which are decrypted according to the block's
                            // encType.
                            PSTRepairReader.Reader.Position = block.startOffset;
                            arrayObj = new PSTRepairArrayManipulation(PSTRepairCompressedPST.ReturnUnEncryptedArray(PSTRepairReader.Reader.ReadBytes(offsetItem.size), offsetItem.identifier, block.encType));
                        }

                        #endregion

                        #region DISK_READ

                        if (PSTRepairReader.Reader.readType == PSTRepairReadTypes.DiskRead)
                        {
                            byte[] buffer = new byte[offsetItem.size];
                            // In disk mode the buffer is sized from offsetItem.size while the read
                            // length comes from block.dataSize.
                            PSTRepairReader.Reader.Read(ref buffer, block.startOffset, block.dataSize);
                            arrayObj = new PSTRepairArrayManipulation(PSTRepairCompressedPST.ReturnUnEncryptedArray(buffer, offsetItem.identifier, block.encType));
                        }

                        #endregion

                        #region COMMON

                        if (arrayObj.array != null)
                        {
                            //security check //added on 12Jan
                            if (PSTRepairArrayReader.IsArrayData(arrayObj.array))
                            {
                                // When IsArrayData accepts the bytes, PSTRepairArrayReader builds
                                // dataArray from them, and that data replaces arrayObj after
                                // decryption with the overload that takes no encryption type.
                                PSTRepairArrayReader arrayReaderObj = new PSTRepairArrayReader(pstObj, arrayObj);
                                arrayObj = new PSTRepairArrayManipulation(PSTRepairCompressedPST.ReturnUnEncryptedArray(arrayReaderObj.dataArray, offsetItem.identifier));
                            }
                            // Table Header
                            tableHeader = returnPSTTableHeader(arrayObj.ReadBytes(12));
                            // The header's two type bytes decide whether the rest is parsed; an
                            // unrecognised pair gives none and this constructor then stops with an
                            // empty tableItems.
                            tableType = returnPSTTableType(tableHeader.tableType);

                            if (tableType != PSTRepairTableType.none)
                            {
                                // Table Items
                                arrayObj.Position = tableHeader.tableSize;
                                // The 16-bit count stored at tableSize is read and 2 is added, so
                                // a stored count of 3 makes fillTableItems read 5 offsets,
                                // starting right after the count because ReadBytes advances
                                // Position.
                                int tableEntriesNo = BitConverter.ToInt16(arrayObj.ReadBytes(2), 0) + 2; // 2 bytes
                                fillTableItems(arrayObj, tableEntriesNo);

                                // B5 Header
                                arrayObj.Position = 12;
                                // Position is reset to 12 first because returnB5Header reads from
                                // wherever Position stands; this takes bytes 12 to 19 of the
                                // block.
                                b5Header = returnB5Header(arrayObj);

                                // The reference is shifted right by 4 to drop its low four bits,
                                // then offset by tableSize; for example a reference of 0x40 gives
                                // 4, and with a tableSize of 500 the position is 504, or 506 for a
                                // _BC table.
                                int BH_EntriesObj = b5Header.tableEntriesReference >> 4;
                                int BH_EntriesPos = BH_EntriesObj + tableHeader.tableSize;

                                if (tableType == PSTRepairTableType._BC)
                                    BH_EntriesPos = BH_EntriesPos + 2;

                                arrayObj.Position = BH_EntriesPos;
                                // Read as a signed 16-bit value at the computed position, so
                                // values above 0x7FFF come out negative.
                                tablePropertiesStart = BitConverter.ToInt16(arrayObj.ReadBytes(2), 0);

                                // Takes the first entry, in list order, that is greater than
                                // tablePropertiesStart; with items 12, 20, 44, 80 and a start of
                                // 20 the end becomes 44, and if no entry is greater the end stays
                                // 0.
                                for (int tableIntem = 0; tableIntem < tableItems.Count; tableIntem++)
                                {
                                    if (tableItems[tableIntem] <= tablePropertiesStart)
                                        continue;
                                    else
                                    {
                                        tablePropertiesEnd = tableItems[tableIntem];
                                        break;
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Same steps as the 64-bit constructor, except that pstObj is not passed by ref, the
        /// header is built from the whole array without moving Position, and the B5 and property
        /// steps run even when the table type is none.
        /// </summary>
        public PSTRepairReadTable(PSTRepairReader pstObj, _32Bit_OffsetItem offsetItem)
        {
            try
            {
                PSTRepairTableBlocks block = new PSTRepairTableBlocks();
                pstObj.PstTableBlocks.TryGetValue(offsetItem.identifier, out block);

                {
                    tableItems = new List<int>();

                    if (block.startOffset > 0)
                    {
                        #region FILE_READ

                        if (PSTRepairReader.Reader.readType == PSTRepairReadTypes.FileRead)
                        {
                            PSTRepairReader.Reader.Position = block.startOffset;
                            arrayObj = new PSTRepairArrayManipulation(PSTRepairCompressedPST.ReturnUnEncryptedArray(PSTRepairReader.Reader.ReadBytes(offsetItem.size), offsetItem.identifier, block.encType));
                        }

                        #endregion

                        #region DISK_READ

                        if (PSTRepairReader.Reader.readType == PSTRepairReadTypes.DiskRead)
                        {
                            byte[] buffer = new byte[offsetItem.size];
                            PSTRepairReader.Reader.Read(ref buffer, block.startOffset, block.dataSize);
                            arrayObj = new PSTRepairArrayManipulation(PSTRepairCompressedPST.ReturnUnEncryptedArray(buffer, offsetItem.identifier, block.encType));
                        }

                        #endregion

                        #region COMMON

                        if (arrayObj.array != null)
                        {
                            //security check //added on 12Jan
                            if (PSTRepairArrayReader.IsArrayData(arrayObj.array))
                            {
                                PSTRepairArrayReader arrayReaderObj = new PSTRepairArrayReader(pstObj, arrayObj);
                                arrayObj = new PSTRepairArrayManipulation(PSTRepairCompressedPST.ReturnUnEncryptedArray(arrayReaderObj.dataArray, offsetItem.identifier));
                            }
                            // Table Header
                            tableHeader = returnPSTTableHeader(arrayObj.array);
                            // Unlike the 64-bit path, a none type here only skips filling
                            // tableItems; the B5 header and property start are still read.
                            tableType = returnPSTTableType(tableHeader.tableType);

                            if (tableType != PSTRepairTableType.none)
                            {
                                // Table Items
                                arrayObj.Position = tableHeader.tableSize;
                                int tableEntriesNo = BitConverter.ToInt16(arrayObj.ReadBytes(2), 0) + 2; // 2 bytes
                                fillTableItems(arrayObj, tableEntriesNo);
                            }

                            // B5 Header
                            arrayObj.Position = 12;
                            // Reached even for an unrecognised table type, in which case
                            // tableItems is empty and tablePropertiesEnd stays 0.
                            b5Header = returnB5Header(arrayObj);

                            int BH_EntriesObj = b5Header.tableEntriesReference >> 4;
                            int BH_EntriesPos = BH_EntriesObj + tableHeader.tableSize;

                            if (tableType == PSTRepairTableType._BC)
                                BH_EntriesPos = BH_EntriesPos + 2;


                            arrayObj.Position = BH_EntriesPos;
                            tablePropertiesStart = BitConverter.ToInt16(arrayObj.ReadBytes(2), 0);

                            for (int tableIntem = 0; tableIntem < tableItems.Count; tableIntem++)
                            {
                                if (tableItems[tableIntem] <= tablePropertiesStart)
                                    continue;
                                else
                                {
                                    tablePropertiesEnd = tableItems[tableIntem];
                                    break;
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// To read B5 header of Table.
        /// </summary>
        /// <param name="arrayObj">Instance of 'PSTRepairArrayManipulation'</param>
        /// <returns>instance of '_B5_TableHeader'</returns>
        private _B5_TableHeader returnB5Header(PSTRepairArrayManipulation arrayObj)
        {
            // Reads 8 bytes from the current Position and advances it, so the caller must position
            // arrayObj first.
            return new _B5_TableHeader(arrayObj.ReadBytes(8));
        }

        /// <summary>
        /// To return the type of the Table. i.e whether it is of A5, AC, BC type
        /// </summary>
        /// <param name="byteValue">2 byte values</param>
        /// <returns>PSTRepairTableType enum value</returns>
        private PSTRepairTableType returnPSTTableType(byte[] byteValue)
        {
            // Stays none unless the first byte is 0xEC and the second byte matches one of the
            // seven listed values.
            PSTRepairTableType ptype = PSTRepairTableType.none;
            byte byteLow = byteValue[0];
            byte byteHigh = byteValue[1];

            if (byteLow == 0xEC)
            {
                if (byteHigh == 0x6C)
                    ptype = PSTRepairTableType._6C;

                else if (byteHigh == 0x7C)
                    ptype = PSTRepairTableType._7C;

                else if (byteHigh == 0x8C)
                    ptype = PSTRepairTableType._8C;

                else if (byteHigh == 0x9C)
                    ptype = PSTRepairTableType._9C;

                else if (byteHigh == 0xA5)
                    ptype = PSTRepairTableType._A5; //A5

                else if (byteHigh == 0xAC)
                    ptype = PSTRepairTableType._AC;

                else if (byteHigh == 0xBC)
                    ptype = PSTRepairTableType._BC;
            }
            return ptype;
        }

        /// <summary>
        /// To return the Header of the Table
        /// </summary>
        /// <param name="byteValue">Byte array</param>
        /// <returns>instance of 'PSTRepairTableHeader'</returns>
        private PSTRepairTableHeader returnPSTTableHeader(byte[] byteValue)
        {
            // The whole byte array is handed on; the 64-bit constructor passes only the first 12
            // bytes, while the 32-bit one passes the entire block.
            return new PSTRepairTableHeader(byteValue);
        }

        /// <summary>
        /// To Fill Items available inside the Table
        /// </summary>
        /// <param name="arrayObj">Instance of 'PSTRepairArrayManipulation'</param>
        /// <param name="numOfEntries">no of items inside table</param>
        private void fillTableItems(PSTRepairArrayManipulation arrayObj, int numOfEntries)
        {
            for (int counter = 0; counter < numOfEntries; counter++)
            {
                // Each value is a signed 16-bit number in the machine's byte order, appended in
                // the order read, so Position advances 2 bytes per entry.
                tableItems.Add(BitConverter.ToInt16(arrayObj.ReadBytes(2), 0));
            }
        }
    }
}
