/*
 * Scans a 512-byte chunk of a file image for block layouts and records each candidate in the
 * dictionaries of a PSTRepairReader. ReadPSTBlocks takes the chunk from the static buffer and
 * skips index pages. It tests each 64-byte slot with the local-descriptor, array, table and
 * other-block detectors, then checks for allocation-table markers, which set
 * PSTRepairReader.PstType and so choose the 32-bit or 64-bit layout. Reads beyond the slot go
 * through ReturnBlockData or ReturnArrayData, served from the static _FullBlock window or else
 * from the reader chosen by readUsed. Detectors hand lltype and tableSize to the recorders through
 * static fields, so call order matters, and every instance shares buffer and _FullBlock.
 */
using System;
using System.Collections.Generic;

namespace OSTRepairWizard
{
    public class PSTRepairBlocksFinder
    {
        /// <summary>
        /// Size of one _FullBlock window, 4194304 bytes. Window k covers file offsets k*4194304 up
        /// to (k+1)*4194304, which is how ReturnBlockData and ReturnArrayData turn a file offset
        /// into a window index.
        /// </summary>
        private const int __FullBlockSize = 4194304;

        /// <summary>
        /// Receives every result (PstArrayBlocks, PstTableBlocks, PstOtherBlocks, index items), and
        /// its LastOffsetFound is the lower bound IsOtherBlockFound applies to candidate block
        /// starts.
        /// </summary>
        private PSTRepairReader pstObj;

        /// <summary>
        /// Static, so it is shared by all instances. IsArrayData stores the slot's bytes 4..7 here,
        /// and ReadArrayBlockItems later copies the value into arraySize, so nothing else may
        /// overwrite it between those two calls.
        /// </summary>
        static int tableSize;
        /// <summary>
        /// Written only as a side effect of SetTableType. ReadBDataBlockItems and ReadCompress test
        /// this field right after the call rather than the value SetTableType returns.
        /// </summary>
        PSTRepairTableType tableType = PSTRepairTableType.none;

        /// <summary>
        /// Static length of the current data candidate. IsBCTableBackwardCheck and
        /// IsOtherBlockFound compute it, the small-block readers compare trailers against it, and
        /// ReadTableItem and ReadOtherBlockItem store it as dataSize, so it must not change between
        /// detection and recording.
        /// </summary>
        static int lltype;

        /// <summary>
        /// Chooses the byte source in both read helpers: DiskRead falls back to fileObj, FileRead
        /// falls back to PSTRepairReader.Reader, and any other value makes them return null.
        /// </summary>
        private PSTRepairReadTypes readUsed;

        #region New Changes For Multithreading

        /// <summary>
        /// Assigned only by the three-argument constructor. It is used only for DiskRead reads that
        /// fall outside the _FullBlock window.
        /// </summary>
        OSTRepairWizard.RawReader.PSTRepairFileReader fileObj;

        /// <summary>
        /// The 512-byte chunk under scan. ReadPSTBlocks, the signature searches and
        /// CheckPSTFileType all read this static field rather than a parameter, so it must hold the
        /// chunk before they are called.
        /// </summary>
        public static byte[] buffer;
        /// <summary>
        /// Window of file data that ReturnBlockData and ReturnArrayData copy from when a requested
        /// range falls inside it.
        /// </summary>
        public static byte[] _FullBlock;
        /// <summary>
        /// Index of the window now held in _FullBlock. For example, a count of 1 means the window
        /// starts at 4194304 and ends at 8388608.
        /// </summary>
        public static int _fullBlockCount;

        #endregion

        /// <summary>
        /// Four-byte markers matched in full by getTableValueIndexes, which IsAllocationTableFound
        /// uses. The NBT marker is searched only when no BBT marker is present.
        /// </summary>
        byte[] BBT = new byte[] { 0x84, 0x84, 0x00, 0x00 };   //BBT
        byte[] NBT = new byte[] { 0x83, 0x83, 0x00, 0x00 };   //NBT
        /// <summary>
        /// Two-byte markers matched by getIndexesForDescriptorBlock. IsDescriptorBlock needs
        /// DescriptorBlock anywhere after index 0, and IsOffsetBlock needs OffsetBlock at 496 or
        /// 500.
        /// </summary>
        byte[] DescriptorBlock = new byte[] { 0x81, 0x81 };
        byte[] OffsetBlock = new byte[] { 0x80, 0x80 };
        /// <summary>
        /// Compared with the first four bytes of buffer by CheckPSTFileType.
        /// </summary>
        byte[] encryption = new byte[] { 0x21, 0x42, 0x44, 0x4e };
        /// <summary>
        /// Set by IsPSTHeaderFound when the chunk starts with the encryption bytes. Nothing in this
        /// class clears it after construction.
        /// </summary>
        public bool isPSTFileFound = false;
        public long lastAllocationTableValue = 0;
        public bool allocationTableFlag = false;

        /// <summary>
        /// Index of the 64-byte slot loop in ReadPSTBlocks. Detectors add (block size - 64) to it,
        /// so the loop's own += 64 lands just past a block they matched. For example, a 192-byte
        /// block adds 128, and the next slot tested is 192 bytes after the block's start.
        /// </summary>
        int blockCounter = 0;

        /// <summary>
        /// Allocates a 4194304-byte _FullBlock and a 512-byte buffer. Both are static, so this
        /// replaces them for every existing instance as well.
        /// </summary>
        public PSTRepairBlocksFinder(
            PSTRepairReader pstObj,
            PSTRepairReadTypes readType,
            OSTRepairWizard.RawReader.PSTRepairFileReader fileReader
            )
        {
            this.tableType = PSTRepairTableType.none;

            fileObj = fileReader;
            this.pstObj = pstObj;
            this.readUsed = readType;
            isPSTFileFound = false;
            _FullBlock = new byte[__FullBlockSize];
            buffer = new byte[512];
        }

        /// <summary>
        /// Nulls the shared buffer and window and resets the window count for every instance. A
        /// scan cannot run until buffer is assigned again, and fileObj stays null here.
        /// </summary>
        public PSTRepairBlocksFinder(
            PSTRepairReader pstObj,
            PSTRepairReadTypes readType
            )
        {
            this.tableType = PSTRepairTableType.none;

            this.pstObj = pstObj;
            this.readUsed = readType;

            _fullBlockCount = 0;
            buffer = null;
            _FullBlock = null;
        }

        #region Final Functions

        /// <summary>
        /// Reads arrayLength bytes at offsetItemIdentifier and checks the 64-bit trailer in the
        /// last 16 bytes: Int16 type at +0 and Int32 size at +8. It accepts only when the type
        /// equals itemSize and the size is even and positive. For a 128-byte array the type is read
        /// at 112 and the size at 120.
        /// </summary>
        private bool ReadPST64BitArrayBlocks(int arrayLength, long offsetItemIdentifier, int itemSize)
        {
            bool retVal;
            byte[] arrayReader = new byte[arrayLength];
            // ReturnBlockData gives null on a failed read or an unsupported readUsed, which the
            // next check turns into false.
            arrayReader = ReturnBlockData(offsetItemIdentifier, 0, arrayReader.Length);
            if (arrayReader == null)
                return false;
            int arrayOffset = arrayReader.Length - 16;
            int arrayType = BitConverter.ToInt16(arrayReader, arrayOffset);
            int arraySize = BitConverter.ToInt32(arrayReader, arrayOffset + 8);
            //this conditions checks if we reached the data block and not 
            //wrong position. for e.g end of array or block start of array or block
            if (arrayType == itemSize && arraySize % 2 == 0 && arraySize > 0)
            {
                // The trailer's size value, not the block's file offset, is passed as the key
                // under which the array is stored.
                ReadArrayBlockItems(arrayReader, arraySize);
                retVal = true;
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Same as the 64-bit reader except the type is read at +4 in the last 16 bytes, which is
        /// the start of a 12-byte trailer. For a 64-byte array the type is at 52 and the size at
        /// 56.
        /// </summary>
        private bool ReadPST32BitArrayBlocks(int arrayLength, long offsetItemIdentifier, int itemSize)
        {
            bool retVal;
            byte[] arrayReader = new byte[arrayLength];
            arrayReader = ReturnBlockData(offsetItemIdentifier, 0, arrayReader.Length);
            if (arrayReader == null)
                return false;
            int arrayOffset = arrayReader.Length - 16;
            int arrayType = BitConverter.ToInt16(arrayReader, arrayOffset + 4);
            int arraySize = BitConverter.ToInt32(arrayReader, arrayOffset + 8);
            //this conditions checks if we reached the data block and not 
            //wrong position. for e.g end of array or block start of array or block
            if (arrayType == itemSize && arraySize % 2 == 0 && arraySize > 0)
            {
                ReadArrayBlockItems(arrayReader, arraySize);
                retVal = true;
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// The arrayReader argument is ignored and replaced. The method reads the last 16 bytes of
        /// the block starting at offsetItemIdentifier: Int16 type at 0 and Int32 size at 8. The
        /// type must equal lltype and the size must be even and positive. On a match the block is
        /// recorded as a Compressed table keyed by that size. A null read throws on .Length, and
        /// the catch turns it into false.
        /// </summary>
        private bool ReadSmallBDataBlockItems64Bit(long offsetItemIdentifier, int fullBlockSize, byte[] arrayReader)
        {
            bool retVal;
            try
            {
                arrayReader = new byte[16];
                arrayReader = ReturnBlockData(
                    (offsetItemIdentifier + fullBlockSize) - 16, 0,
                    16);
                int arrayOffsetSmall = arrayReader.Length - 16;
                int type = BitConverter.ToInt16(arrayReader, arrayOffsetSmall);
                int dataSize = BitConverter.ToInt32(arrayReader, arrayOffsetSmall + 8);
                if (type == lltype && dataSize % 2 == 0 && dataSize > 0)
                {
                    ReadTableItem(fullBlockSize, offsetItemIdentifier, PSTRepairEncryptionType.Compressed, dataSize);
                    retVal = true;
                    return retVal;
                }
            }
            catch
            {
            }
            retVal = false;
            return retVal;
        }

        /// <summary>
        /// Works from the block that ends with the slot at offsetItemIdentifier.
        /// ReturnArrayData(offset, fullBlockSize, n) reads at offset + 64 - fullBlockSize, which is
        /// that block's first byte. The first four bytes are decoded with itemSize. Bytes 0..1 give
        /// an internal offset byteCount, which must lie inside the block, and bytes 2..3 set
        /// tableType.
        /// </summary>
        private bool ReadBDataBlockItems(
            long offsetItemIdentifier, int fullBlockSize, int itemSize)
        {
            bool retVal;
            try
            {
                byte[] arrayReader = new byte[4];
                arrayReader = ReturnArrayData(offsetItemIdentifier, fullBlockSize, 4);

                int byteCount;
                if (arrayReader != null)
                {
                    PSTRepairCompressedPST.DecodeHighlyEncryptedArray(arrayReader, (uint)itemSize, 0);
                    byteCount = BitConverter.ToInt16(arrayReader, 0);
                    if (byteCount > 0 && byteCount < fullBlockSize)
                    {
                        PSTRepairEncryptionType result = SetTableType(arrayReader);
                        if (tableType == PSTRepairTableType._BC || tableType == PSTRepairTableType._7C)
                        {

                            // Reads the two bytes at block start + byteCount, since the remaining
                            // argument fullBlockSize - byteCount moves the read forward by
                            // byteCount. They are decoded at that same position.
                            arrayReader = ReturnArrayData(offsetItemIdentifier, fullBlockSize - byteCount, 2);
                            PSTRepairCompressedPST.DecodeHighlyEncryptedArray(arrayReader, (uint)itemSize, byteCount);
                            // Expected length: byteCount + (n + 1) * 2 + 4, where n is the decoded
                            // Int16. For example, byteCount 100 and n 3 give 112. This must equal
                            // the lltype taken from the trailer before the table is recorded with
                            // its start offset and keyed by itemSize.
                            if ((byteCount + ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2 + 2) == lltype)
                            {
                                ReadTableItem(
                                    fullBlockSize,
                                    (offsetItemIdentifier + 64) - fullBlockSize,
                                    PSTRepairEncryptionType.HighlyCompressed,
                                    itemSize);
                                retVal = true;
                                return retVal;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            retVal = false;
            return retVal;
        }

        /// <summary>
        /// 32-bit Simple check. The argument array is replaced by the last 12 bytes of the block
        /// starting at offsetItemIdentifier: Int16 type at 0 and Int32 size at 4. The type must
        /// equal lltype.
        /// </summary>
        private bool ReadSmallBDataBlockItemsSimple(
            long offsetItemIdentifier,
            int fullBlockSize,
            byte[] arrayReader
            )
        {
            bool retVal;
            try
            {
                arrayReader = new byte[12];
                arrayReader = ReturnBlockData(
                    (offsetItemIdentifier + fullBlockSize) - 12,
                    0,
                    arrayReader.Length);
                int arrayOffsetSmall = arrayReader.Length - 12;
                int type = BitConverter.ToInt16(arrayReader, arrayOffsetSmall);
                int dataSize = BitConverter.ToInt32(arrayReader, arrayOffsetSmall + 4);
                if (type == lltype && dataSize % 2 == 0 && dataSize > 0)
                {
                    // Skips the slots this block covers before recording it. For a 128-byte block
                    // the counter gains 64.
                    blockCounter += fullBlockSize - 64;
                    ReadTableItem(fullBlockSize, (offsetItemIdentifier), PSTRepairEncryptionType.Simple, dataSize);
                    retVal = true;
                    return retVal;
                }
            }
            catch
            {
            }
            retVal = false;
            return retVal;
        }

        /// <summary>
        /// Reads arrayLength bytes at offsetItemIdentifier and checks the 32-bit trailer: type at
        /// length - 12 and size at length - 8, type equal to itemSize, size even and positive. The
        /// bytes then go to ReadLocalDescriptorBlockItems with the size as the key. A null read
        /// throws inside the try, and the method returns false.
        /// </summary>
        private bool ReadPST32BitBDataBlocks(
            long offsetItemIdentifier, int arrayLength, int itemSize)
        {
            bool retVal;
            try
            {
                byte[] arrayReader = new byte[arrayLength];
                arrayReader = ReturnBlockData(
                    offsetItemIdentifier, 0, arrayReader.Length);
                int arrayOffset = arrayReader.Length - 16;
                int arrayType = BitConverter.ToInt16(arrayReader, arrayOffset + 4);
                int arraySize = BitConverter.ToInt32(arrayReader, arrayOffset + 8);

                if (arrayType == itemSize && arraySize % 2 == 0 && arraySize > 0)
                {
                    ReadLocalDescriptorBlockItems(arrayReader, arraySize);
                    retVal = true;
                    return retVal;
                }
            }
            catch
            {
            }
            retVal = false;
            return retVal;
        }

        /// <summary>
        /// 64-bit counterpart: the type is at length - 16 and a 32-bit size at length - 8, widened
        /// to long before the same even and positive test.
        /// </summary>
        private bool ReadPST64BitBDataBlocks(
            long offsetItemIdentifier, int arrayLength, int itemSize)
        {
            bool retVal;
            try
            {
                byte[] arrayReader = new byte[arrayLength];
                arrayReader = ReturnBlockData(
                    offsetItemIdentifier, 0, arrayReader.Length);
                int arrayOffset = arrayReader.Length - 16;
                int arrayType = BitConverter.ToInt16(arrayReader, arrayOffset);
                long arraySize = BitConverter.ToInt32(arrayReader, arrayOffset + 8);

                if (arrayType == itemSize && arraySize % 2 == 0 && arraySize > 0)
                {
                    ReadLocalDescriptorBlockItems(arrayReader, arraySize);
                    retVal = true;
                    return retVal;
                }
            }
            catch
            {
            }
            retVal = false;
            return retVal;
        }

        /// <summary>
        /// 64-bit Simple check on the last 16 bytes of the block starting at offsetItemIdentifier:
        /// Int16 type at 0 must equal lltype, and the Int64 size at 8 must be even and positive.
        /// The table is recorded first, keyed by that size, and blockCounter is advanced afterward.
        /// </summary>
        private bool ReadSmallBDataBlockItems(
            long offsetItemIdentifier, int fullBlockSize)
        {
            bool retVal;
            try
            {
                byte[] arrayReader = new byte[16];
                arrayReader = ReturnBlockData(
                    (offsetItemIdentifier + fullBlockSize) - 16,
                    0,
                    arrayReader.Length);

                int arrayOffsetSmall = arrayReader.Length - 16;
                int type = BitConverter.ToInt16(arrayReader, arrayOffsetSmall);
                long dataSize = BitConverter.ToInt64(arrayReader, arrayOffsetSmall + 8);

                if (type == lltype && dataSize % 2 == 0 && dataSize > 0)
                {
                    ReadTableItem(fullBlockSize,
                        offsetItemIdentifier,
                        PSTRepairEncryptionType.Simple,
                        dataSize);
                    blockCounter += fullBlockSize - 64;
                    retVal = true;
                    return retVal;
                }
            }
            catch
            {
            }
            retVal = false;
            return retVal;
        }

        /// <summary>
        /// 64-bit counterpart of ReadBDataBlockItems. It takes a long key and has no null check, so
        /// a failed read throws and returns false. It also requires the computed length to be at
        /// most 8176 besides matching lltype.
        /// </summary>
        private bool ReadCompress(
            long offsetItemIdentifier,
            int fullBlockSize,
            long itemSize
            )
        {
            bool retVal;
            try
            {
                byte[] arrayReader = new byte[4];
                // Reads the first four bytes of the block that ends with the slot at
                // offsetItemIdentifier, that is, at offset + 64 - fullBlockSize.
                arrayReader = ReturnArrayData(offsetItemIdentifier, fullBlockSize, 4);
                PSTRepairCompressedPST.DecodeHighlyEncryptedArray(arrayReader, (uint)itemSize, 0);
                int byteCount = BitConverter.ToInt16(arrayReader, 0);


                if (byteCount > 0 && byteCount < fullBlockSize)
                {
                    PSTRepairEncryptionType result = SetTableType(arrayReader);
                    if (tableType == PSTRepairTableType._BC || tableType == PSTRepairTableType._7C)
                    {
                        arrayReader = ReturnArrayData(offsetItemIdentifier, fullBlockSize - byteCount, 2);
                        PSTRepairCompressedPST.DecodeHighlyEncryptedArray(arrayReader, (uint)itemSize, byteCount);

                        // Example: byteCount 200 and a decoded count of 5 give 200 + 12 + 4 = 216.
                        // This must equal lltype.
                        int dataLengthFinal = byteCount + ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2 + 2;
                        if (dataLengthFinal > 0 && dataLengthFinal <= 8176 && dataLengthFinal == lltype)
                        {
                            ReadTableItem(
                                fullBlockSize,
                                offsetItemIdentifier + 64 - fullBlockSize,
                                PSTRepairEncryptionType.HighlyCompressed,
                                itemSize);
                            retVal = true;
                            return retVal;
                        }
                    }
                }
            }
            catch
            {
            }
            retVal = false;
            return retVal;
        }

        /// <summary>
        /// The arrayReader argument is replaced. Of the 16 bytes read at the block's end, only the
        /// last 12 are used because the offset is length - 12. That puts the Int16 type at block
        /// end - 12 and the Int32 size at block end - 8, the 32-bit trailer. A match is recorded as
        /// a Compressed table keyed by the size.
        /// </summary>
        private bool ReadSmallBDataBlockItemsCompressed(
            long offsetItemIdentifier,
            int fullBlockSize,
            byte[] arrayReader
            )
        {
            bool retVal;
            try
            {
                arrayReader = new byte[16];
                arrayReader = ReturnBlockData(
                    (offsetItemIdentifier + fullBlockSize) - 16,
                    0,
                    16);
                int arrayOffsetSmall = arrayReader.Length - 12;
                int type = BitConverter.ToInt16(arrayReader, arrayOffsetSmall);
                int dataSize = BitConverter.ToInt32(arrayReader, arrayOffsetSmall + 4);

                if (type == lltype && dataSize % 2 == 0 && dataSize > 0)
                {
                    ReadTableItem(fullBlockSize,
                        offsetItemIdentifier,
                        PSTRepairEncryptionType.Compressed,
                        dataSize);
                    retVal = true;
                    return retVal;
                }
            }
            catch
            {
            }
            retVal = false;
            return retVal;
        }


        #endregion


        #region Important Functions

        /// <summary>
        /// Adds a 12-byte trailer and rounds up to a multiple of 64. Zero and negative inputs come
        /// back unchanged. Examples: 40 -&gt; 52 -&gt; 64, 116 -&gt; 128 -&gt; 128, and 8180 -&gt;
        /// 8192, which is why the 32-bit checks cap lengths at 8180.
        /// </summary>
        private int get32BitBlockSize(int value)
        {
            int result = value;
            if(result > 0)
            {
                result = result + 12;
                int value1 = result % 64;
                int value2 = result / 64;
                if (value1 > 0)
                {
                    result = value2 * 64 + 64;
                }
            }
            return result;
        }

        /// <summary>
        /// Same as get32BitBlockSize but with a 16-byte trailer, as used by the newer layout.
        /// Example: 100 -&gt; 116 -&gt; 128; 48 -&gt; 64 stays 64.
        /// </summary>
        private int get64BitBlockSize(int value)
        {
            int result = value;
            if (result > 0)
            {
                result = result + 16;
                int value1 = result % 64;
                int value2 = result / 64;
                if (value1 > 0)
                {
                    result = value2 * 64 + 64;
                }
            }
            return result;
        }

        /// <summary>
        /// Maps bytes 2 and 3 of a block header to a table kind and encoding. EC with BC or 7C
        /// gives Simple, FF with 1C or 93 gives Compressed for the same two kinds, and anything
        /// else gives none and None. The field tableType is always overwritten, including on a
        /// miss.
        /// </summary>
        private PSTRepairEncryptionType SetTableType(
            byte[] blockTypeArray)
        {
            byte blockType;
            byte blockLevel;

            blockType = blockTypeArray[2];
            blockLevel = blockTypeArray[3];

            if (blockType == 0xEC)
            {
                if (blockLevel == 0xBC)
                {
                    tableType = PSTRepairTableType._BC;
                    return PSTRepairEncryptionType.Simple;
                }
                if (blockLevel == 0x7C)
                {
                    tableType = PSTRepairTableType._7C;
                    return PSTRepairEncryptionType.Simple;
                }
            }
            else if (blockType == 0xFF)
            {
                if (blockLevel == 0x1C)
                {
                    tableType = PSTRepairTableType._BC;
                    return PSTRepairEncryptionType.Compressed;
                }
                else if (blockLevel == 0x93)
                {
                    tableType = PSTRepairTableType._7C;
                    return PSTRepairEncryptionType.Compressed;
                }
            }

            tableType = PSTRepairTableType.none;
            return PSTRepairEncryptionType.None;
        }

        /// <summary>
        /// True only when all four bytes of encryption match the start of the static buffer.
        /// </summary>
        private bool CheckPSTFileType()
        {
            bool result;
            if (encryption[0] == buffer[0])
            {
                for (int i = 1; i < encryption.Length; i++)
                {
                    if (encryption[i] == buffer[i])
                    {
                        continue;
                    }
                    else
                    {
                        result = false;
                        return result;
                    }
                }
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Finds the next index at or after startIndex where all of targetBytes occur in buffer.
        /// Array.IndexOf locates candidates for the first byte, and checkForBBTBytes confirms the
        /// rest. Candidates with fewer than four bytes left are skipped, and the search resumes one
        /// byte later. It returns -1 when nothing is found, and also when an exception such as an
        /// out-of-range start is caught.
        /// </summary>
        private int checkForArrayData32(byte[] targetBytes, int startIndex)
        {
            int returnIndex;
            try
            {
                int i = 0;
                while (i + 8 < buffer.Length)
                {
                    i = Array.IndexOf(buffer, targetBytes[0], startIndex);
                    if (i == -1)
                    {
                        return -1;
                    }
                    if (i + 3 < buffer.Length)
                    {
                        if (checkForBBTBytes(targetBytes, i))
                        {
                            returnIndex = i;
                            return returnIndex;
                        }
                    }
                    startIndex = i + 1;
                }
            }
            catch
            {
            }
            returnIndex = -1;
            return returnIndex;
        }

        /// <summary>
        /// Compares targetBytes[1..] with buffer starting at indexValue + 1. The caller must ensure
        /// those positions exist.
        /// </summary>
        private bool checkForBBTBytes(byte[] targetBytes, int indexValue)
        {
            bool returnValue = true;
            for (int i = 1; i < targetBytes.Length; i++)
            {
                if (buffer[indexValue + i] == targetBytes[i])
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Two-byte version of checkForArrayData32. Only targetBytes[0] and targetBytes[1] are
        /// compared, so longer targets match on their first two bytes.
        /// </summary>
        private int checkForArrayData(byte[] targetBytes, int startIndex)
        {
            int returnIndex;
            try
            {
                int i = 0;
                while (i + 8 < buffer.Length)
                {
                    i = Array.IndexOf(buffer, targetBytes[0], startIndex);
                    if (i == -1)
                    {
                        return -1;
                    }
                    if (i + 1 < buffer.Length)
                    {
                        if (buffer[i + 1] == targetBytes[1])
                        {
                            returnIndex = i;
                            return returnIndex;
                        }
                    }
                    startIndex = i + 1;
                }
            }
            catch
            {
            }
            returnIndex = -1;
            return returnIndex;
        }

        #endregion
        
        #region Main Function

        /// <summary>
        /// Finds the full BBT marker in the static buffer, while array supplies only the bounds and
        /// the source of the copied values. For each marker, the Int32 at +4 is tested with
        /// Find64BitAllocationTable, and a pass sets PstType to ThirtyTwo. Otherwise the Int32 at
        /// +8 is tested, and a pass sets SixtyFour. The first passing value is returned.
        /// </summary>
        public int IsAllocationTableFound(
            byte[] array
            )
        {
            int returnValue;
            try
            {

                List<int> allocationTablePositions =
                    getTableValueIndexes(BBT);

                if (allocationTablePositions.Count > 0)
                {
                    byte[] localDescriptorFoundBytes = new byte[4];
                    for (int i = 0; i < allocationTablePositions.Count; i++)
                    {
                        if (allocationTablePositions[i] + 8 < array.Length)//data lenth
                        {
                            // set source position
                            Buffer.BlockCopy(array, allocationTablePositions[i] + 4,
                                localDescriptorFoundBytes, 0, localDescriptorFoundBytes.Length);
                            int blockSize = BitConverter.ToInt32(localDescriptorFoundBytes, 0);
                            bool FoundAllocationTableValue = Find64BitAllocationTable(blockSize);
                            if (FoundAllocationTableValue == true)
                            {
                                PSTRepairReader.PstType = PSTRepairType.ThirtyTwo;
                                returnValue = blockSize;
                                return returnValue;
                            }
                        }
                        if (allocationTablePositions[i] + 8 < array.Length)//data lenth
                        {
                            // set source position
                            Buffer.BlockCopy(array, allocationTablePositions[i] + 8,
                                localDescriptorFoundBytes, 0, localDescriptorFoundBytes.Length);
                            int blockSize = BitConverter.ToInt32(localDescriptorFoundBytes, 0);
                            bool FoundAllocationTableValue = Find64BitAllocationTable(blockSize);
                            if (FoundAllocationTableValue == true)
                            {
                                PSTRepairReader.PstType = PSTRepairType.SixtyFour;
                                returnValue = blockSize;
                                return returnValue;
                            }
                        }
                    }
                }
                else
                {
                    byte[] localDescriptorFoundBytes = new byte[4];
                    allocationTablePositions = getTableValueIndexes(NBT);
                    for (int i = 0; i < allocationTablePositions.Count; i++)
                    {
                        if (allocationTablePositions[i] + 8 < array.Length)//data lenth
                        {
                            // set source position
                            Buffer.BlockCopy(array, allocationTablePositions[i] + 4,
                                localDescriptorFoundBytes, 0, localDescriptorFoundBytes.Length);
                            int blockSize = BitConverter.ToInt32(localDescriptorFoundBytes, 0);
                            bool FoundAllocationTableValue = Find32BitAllocationTable(blockSize);
                            if (FoundAllocationTableValue == false)
                            {
                                Buffer.BlockCopy(array, allocationTablePositions[i] + 8,
                                localDescriptorFoundBytes, 0, localDescriptorFoundBytes.Length);
                                blockSize = BitConverter.ToInt32(localDescriptorFoundBytes, 0);
                                FoundAllocationTableValue = Find32BitAllocationTable(blockSize);
                                if (FoundAllocationTableValue == true)
                                {
                                    PSTRepairReader.PstType = PSTRepairType.SixtyFour;
                                    returnValue = blockSize;
                                    return returnValue;
                                }
                            }
                            else
                            {
                                PSTRepairReader.PstType = PSTRepairType.ThirtyTwo;
                                returnValue = blockSize;
                                return returnValue;
                            }
                        }
                    }
                }
            }
            catch
            {
                returnValue = 0;
                return returnValue;
            }

            returnValue = 0;
            return returnValue;
        }

        /// <summary>
        /// An array slot starts with 01 01, an Int16 entry count at 2 and an Int32 total at 4. The
        /// total is kept in the static tableSize for ReadArrayBlockItems. Only totals of at least
        /// 64 and counts from 1 to 1019 go on, and a PstType that is neither layout yields false.
        /// </summary>
        public bool IsArrayData(
            byte[] array,
            long position)
        {
            bool retValue;
            if (array[0] == 0x01 && array[1] == 0x01)
            {
                int itemCount = BitConverter.ToInt16(array, 2);
                tableSize = BitConverter.ToInt32(array, 4);
                if (tableSize >= 64 && itemCount < 1020 && itemCount > 0)
                {
                    if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                    {
                        // Newer layout: 8-byte entries plus an 8-byte header. Example: 10 items ->
                        // 88 -> get64BitBlockSize -> 128.
                        int multiplier1 = itemCount * 8 + 8;
                        int multiplier = get64BitBlockSize(multiplier1);
                        if (ReadPST64BitArrayBlocks(
                            multiplier,
                            position,
                            multiplier1))//size of itemSize
                        {
                            // Example from the 10-item case: 128 - 64 = 64, so the loop moves on
                            // to the slot 128 bytes after this one.
                            blockCounter += multiplier - 64;
                            retValue = true;
                            return retValue;
                        }
                    }
                    else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                    {
                        // Older layout: 4-byte entries plus an 8-byte header. Example: 10 items ->
                        // 48 -> get32BitBlockSize -> 64, so nothing is skipped.
                        int multiplier1 = itemCount * 4 + 8;
                        int multiplier = get32BitBlockSize(multiplier1);
                        if (ReadPST32BitArrayBlocks(multiplier, position, multiplier1))//size of itemSize
                        {
                            blockCounter += multiplier - 64;
                            retValue = true;
                            return retValue;
                        }
                    }
                }
            }
            retValue = false;
            return retValue;
        }

        /// <summary>
        /// Tests whether the slot at position starts or ends a table block, based on the encoding
        /// reported for its bytes 2 and 3. Only 64-byte slots are checked. A match records the
        /// table and advances blockCounter, either here or in the helper that is called. Any
        /// PstType other than the two layouts yields false.
        /// </summary>
        public bool IsBCTableBackwardCheck(
            byte[] arrayObj1,
            long position
            )
        {
            bool retValue;
            byte[] bCTableArray = new byte[arrayObj1.Length];
            Array.Copy(arrayObj1, 0, bCTableArray, 0, bCTableArray.Length);

            PSTRepairEncryptionType tableTypeReturn = SetTableType(bCTableArray);
            int bCOffset = 0;

            if (bCTableArray.Length == 64)
            {
                if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    if (tableTypeReturn == PSTRepairEncryptionType.Simple)
                    {
                        // Simple start slot: bytes 0..1 hold an offset into the block. The Int16
                        // count n at that offset gives lltype = offset + (n + 1) * 2 + 4. For
                        // example, offset 100 and n 3 give 112, which get64BitBlockSize rounds to
                        // 128. ReadSmallBDataBlockItems then checks the trailer at position + 112.
                        int decryptionFactor = BitConverter.ToInt16(bCTableArray, bCOffset);
                        bCOffset += 2;
                        if (decryptionFactor <= 8176
                            && decryptionFactor > 0)
                        {
                            byte[] arrayReader = ReturnBlockData(position + decryptionFactor, 0, 2);
                            bCOffset = arrayReader.Length - 2;
                            int multiplier = ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2;
                            lltype = decryptionFactor + 2 + multiplier;
                            // 8176 rounds to exactly 8192 with the 16-byte trailer, so the
                            // candidate block never exceeds 8192 bytes.
                            if (lltype <= 8176
                               && lltype > 0)
                            {
                                int multiplier1 = get64BitBlockSize(lltype);
                                if (ReadSmallBDataBlockItems(position, multiplier1))
                                {
                                    retValue = true;
                                    return retValue;
                                }
                            }
                        }
                    }
                    else if (tableTypeReturn != PSTRepairEncryptionType.Compressed)
                    {

                        // Any other slot may be the last slot of a cyclic-encoded table, checked
                        // from this slot's own last 16 bytes, so lltype comes from the trailer, not
                        // from the offsets.
                        bCOffset = bCTableArray.Length - 16;
                        lltype = BitConverter.ToInt16(bCTableArray, bCOffset);
                        if (lltype <= 8176
                        && lltype > 0)
                        {
                            // The 64-bit trailer holds an Int16 length at 48 and an Int64 value at
                            // 56. That value must be even and positive, and it becomes both the
                            // decoding key and the dictionary key in ReadCompress.
                            long blockLength = BitConverter.ToInt64(bCTableArray, bCOffset + 8);
                            if (blockLength % 2 == 0 && blockLength > 0)
                            {
                                int multiplier1 = get64BitBlockSize(lltype);
                                if (ReadCompress(position,
                                    multiplier1,
                                    blockLength))
                                {
                                    retValue = true;
                                    return retValue;
                                }
                            }
                        }
                    }
                    else
                    {
                        byte[] bCTableArray1 = new byte[4];
                        Buffer.BlockCopy(bCTableArray, 0, bCTableArray1, 0, bCTableArray1.Length);

                        // Permuted tables are decoded first, using only the first four bytes,
                        // before the offset is read.
                        int decryptionFactor = (BitConverter.ToInt16(PSTRepairCompressedPST.ReturnUnEncryptedArray(bCTableArray1, 0, 1), 0));
                        // The decoded offset is only required to be positive here. The length
                        // bound below caps the result.
                        if (decryptionFactor > 0)
                        {
                            byte[] arrayReader = ReturnBlockData(position + decryptionFactor, 0, 2);
                            bCOffset = arrayReader.Length - 2;
                            arrayReader = PSTRepairCompressedPST.ReturnUnEncryptedArray(arrayReader, 0, 1);
                            int multiplier = ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2;
                            lltype = decryptionFactor + 2 + multiplier;
                            if (lltype <= 8176
                                && lltype > 0)
                            {
                                int multiplier1 = get64BitBlockSize(lltype);
                                if (ReadSmallBDataBlockItems64Bit(position,
                                   multiplier1,
                                   arrayReader))
                                {
                                    // ReadSmallBDataBlockItems64Bit does not move the counter, so
                                    // the skip over this block is applied here.
                                    blockCounter += multiplier1 - 64;
                                    retValue = true;
                                    return retValue;
                                }
                            }
                        }
                    }
                }
                else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                {
                    if (tableTypeReturn == PSTRepairEncryptionType.Simple)
                    {
                        // Do not decrypt and perform the task below
                        int decryptionFactor = (BitConverter.ToInt16(bCTableArray, 0));
                        if (decryptionFactor > 0)
                        {
                            byte[] arrayReader = ReturnBlockData(position + decryptionFactor, 0, 2);
                            bCOffset = arrayReader.Length - 2;
                            int multiplier = ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2;
                            lltype = decryptionFactor + 2 + multiplier;
                            if (lltype <= 8180
                                && lltype > 0)
                            {
                                int multiplier1 = get32BitBlockSize(lltype);

                                if (ReadSmallBDataBlockItemsSimple(position, multiplier1, arrayReader))
                                {
                                    retValue = true;
                                    return retValue;
                                }
                            }
                        }
                    }
                    else if (tableTypeReturn != PSTRepairEncryptionType.Compressed)
                    {
                        // As in the newer layout, any other slot may end a cyclic-encoded table.
                        // Older-layout trailer: the last 12 bytes, type at 52 and size at 56.
                        bCOffset = bCTableArray.Length - 12;
                        lltype = BitConverter.ToInt16(bCTableArray, bCOffset);
                        if (lltype <= 8180 &&
                            lltype > 0)
                        {
                            int blockLength = BitConverter.ToInt32(bCTableArray, bCOffset + 4);
                            if (blockLength % 2 == 0 && blockLength > 0)
                            {
                                int multiplier1 = get32BitBlockSize(lltype);
                                // ReadBDataBlockItems walks back from this end slot to the block's
                                // start, and the trailer value acts as decoding key and dictionary
                                // key.
                                if (ReadBDataBlockItems(position, multiplier1, blockLength))
                                {

                                    retValue = true;
                                    return retValue;
                                }
                            }
                        }
                    }
                    else
                    {
                        byte[] bCTableArray1 = new byte[4];
                        //need to do decoding on bcTable array;
                        Buffer.BlockCopy(bCTableArray, 0, bCTableArray1, 0, bCTableArray1.Length);

                        // Same decode-then-read sequence as the 64-bit Compressed branch, but the
                        // trailer is checked by ReadSmallBDataBlockItemsCompressed, and
                        // blockCounter is advanced here.
                        int decryptionFactor = (BitConverter.ToInt16(PSTRepairCompressedPST.ReturnUnEncryptedArray(bCTableArray1, 0, 1), 0));
                        if (decryptionFactor > 0)
                        {
                            byte[] arrayReader = ReturnBlockData(position + decryptionFactor, 0, 2);
                            bCOffset = arrayReader.Length - 2;

                            arrayReader = PSTRepairCompressedPST.ReturnUnEncryptedArray(arrayReader, 0, 1);
                            int multiplier = ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2;
                            lltype = decryptionFactor + 2 + multiplier;
                            if (lltype <= 8180
                                && lltype > 0)
                            {
                                int multiplier1 = get32BitBlockSize(lltype);
                                if (ReadSmallBDataBlockItemsCompressed(position, multiplier1, arrayReader))
                                {
                                    blockCounter += multiplier1 - 64;
                                    retValue = true;
                                    return retValue;
                                }
                            }
                        }
                    }
                }
            }
            retValue = false;
            return retValue;
        }

        /// <summary>
        /// Needs the two-byte DescriptorBlock marker in the static buffer after index 0. The bytes
        /// are then parsed first as a 64-bit index node: maximum items 20 or 15 and item size 24 or
        /// 32 make the page count as an index page at any level, though items are read only at
        /// level 0. The 32-bit parse (41 or 31 items, size 12 or 16) counts only at level 0.
        /// PstType changes only under FileRead.
        /// </summary>
        public bool IsDescriptorBlock(
            byte[] array)
        {
            if (getIndexesForDescriptorBlock(DescriptorBlock).Count > 0)
            {
                _64Bit_IndexNode header = new _64Bit_IndexNode(array, true);
                if (header.maximumItems == 20 || header.maximumItems == 15)
                {
                    if (header.itemSize == 24 || header.itemSize == 32)
                    {
                        if (header.nodeLevel == 0)
                        {
                            PSTRepairDescriptorItemsReader.Read64BitItems(ref pstObj, header);
                            if (readUsed == PSTRepairReadTypes.FileRead)
                                PSTRepairReader.PstType = PSTRepairType.SixtyFour;
                        }
                        return true;
                    }
                }
                _32Bit_IndexNode header1 = new _32Bit_IndexNode(array, true);
                if (header1.maximumItems == 41 || header1.maximumItems == 31)
                {
                    if (header1.itemSize == 12 || header1.itemSize == 16)
                    {
                        if (header1.nodeLevel == 0)
                        {
                            PSTRepairDescriptorItemsReader.Read32BitItems(ref pstObj, header1);
                            if (readUsed == PSTRepairReadTypes.FileRead)
                                PSTRepairReader.PstType = PSTRepairType.ThirtyTwo;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A local descriptor slot starts with 02 and has a positive Int16 count at 2. In the
        /// 64-bit layout the Int32 at 4 must be zero, and the payload is count * 24 + 8. For
        /// example, 3 items give 80, which rounds to 128. Exceptions from short or failed reads
        /// become false.
        /// </summary>
        public bool IsLocalDescriptorBlock(
            byte[] array,
            long position)
        {
            try
            {
                if (array[0] == 0x02)
                {
                    int itemCount = BitConverter.ToInt16(array, 2);
                    if (itemCount > 0)
                    {
                        if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                        {

                            int multiplier1 = itemCount * 24 + 8;
                            if (BitConverter.ToInt32(array, 4) == 0 && multiplier1 <= 8176)
                            {
                                int multiplier = get64BitBlockSize(multiplier1);
                                if (ReadPST64BitBDataBlocks(
                                    position,
                                    multiplier,
                                    multiplier1))
                                    //size of itemSize
                                {
                                    blockCounter += multiplier - 64;
                                    return true;
                                }
                            }
                        }
                        else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                        {

                            // Older layout: 12-byte entries plus 4. Example: 3 items -> 40 ->
                            // get32BitBlockSize -> 64.
                            int multiplier1 = itemCount * 12 + 4;
                            if (multiplier1 <= 8180 && multiplier1 > 0)
                            {
                                int multiplier = get32BitBlockSize(multiplier1);
                                if (ReadPST32BitBDataBlocks(
                                    position,
                                    multiplier,
                                    multiplier1))
                                    //size of itemSize
                                {
                                    blockCounter += multiplier - 64;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        public bool IsOffsetBlock(
            byte[] array
            )
        {
            // The marker counts only at 496 or 500 in the chunk. Otherwise this mirrors
            // IsDescriptorBlock with false passed to the node parsers, and no items are read. Both
            // layouts return true at any node level.
            List<int> foundOffsetBlockPositions = getIndexesForDescriptorBlock(OffsetBlock);
            for (int i = 0; i < foundOffsetBlockPositions.Count; i++)
            {
                if (foundOffsetBlockPositions[i] == 500 || foundOffsetBlockPositions[i] == 496)
                {
                    _64Bit_IndexNode header = new _64Bit_IndexNode(array, false);
                    if (header.maximumItems == 20 || header.maximumItems == 15)
                    {
                        if (header.itemSize == 24 || header.itemSize == 32)
                        {
                            if (readUsed == PSTRepairReadTypes.FileRead)
                                PSTRepairReader.PstType = PSTRepairType.SixtyFour;
                            return true;
                        }
                    }
                    _32Bit_IndexNode header1 = new _32Bit_IndexNode(array, false);
                    if (header1.maximumItems == 41 || header1.maximumItems == 31)
                    {
                        if (header1.itemSize == 12 || header1.itemSize == 16)
                        {
                            if (readUsed == PSTRepairReadTypes.FileRead)
                                PSTRepairReader.PstType = PSTRepairType.ThirtyTwo;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads a block trailer from the slot's own last 16 bytes in the 64-bit layout or last 12
        /// in the 32-bit layout. Fields are the Int16 length, the Int32 just after it, the Int32
        /// key and a final Int32 that must be zero in the 64-bit layout and non-zero in the 32-bit
        /// one. lltype is overwritten before any test, even when the slot is rejected.
        /// </summary>
        public bool IsOtherBlockFound(
            byte[] array,
            long position)
        {
            if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
            {
                int startIndex = (array.Length - 16);
                lltype = BitConverter.ToInt16(array, startIndex);
                int blockSignature = BitConverter.ToInt32(array, startIndex + 2);
                int multiplier1 = BitConverter.ToInt32(array, startIndex + 8);
                int endIndex = BitConverter.ToInt32(array, startIndex + 12);
                if (lltype > 0 && lltype <= 8176 &&
                    multiplier1 % 2 == 0 && multiplier1 > 0 &&
                    blockSignature != 0 && endIndex == 0)
                {
                    // The block's implied start, position - lltype, must not lie before
                    // pstObj.LastOffsetFound. A passing block is recorded but blockCounter is not
                    // advanced.
                    if ((position - lltype) >= pstObj.LastOffsetFound)
                    {
                        int multiplier = get64BitBlockSize(lltype);
                        ReadOtherBlockItem(multiplier, position, multiplier1);
                        return true;
                    }

                }

            }
            else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
            {
                int startIndex = (array.Length - 12);
                // In the 32-bit layout the length is at 52, the signature Int32 at 54, the key at
                // 56 and the end field at 60.
                lltype = BitConverter.ToInt16(array, startIndex);
                int blockSignature = BitConverter.ToInt32(array, startIndex + 2);
                int multiplier1 = BitConverter.ToInt32(array, startIndex + 4);
                int endIndex = BitConverter.ToInt32(array, startIndex + 8);
                if (lltype > 0 && lltype <= 8180 &&
                    multiplier1 % 2 == 0 && multiplier1 > 0 &&
                    blockSignature != 0 && endIndex != 0)
                {
                    if ((position - lltype) >= pstObj.LastOffsetFound)
                    {
                        int multiplier = get32BitBlockSize(lltype);
                        ReadOtherBlockItem(multiplier, position, multiplier1);
                        return true;
                    }

                }
            }
            return false;
        }

        #endregion


        #region New Functions

        /// <summary>
        /// Sets isPSTFileFound and clears allocationTableFlag when the chunk starts with the
        /// encryption bytes. A non-matching chunk leaves both fields unchanged.
        /// </summary>
        public void IsPSTHeaderFound()
        {
            if (CheckPSTFileType())
            {
                isPSTFileFound = true;
                allocationTableFlag = false;
            }
        }

        /// <summary>
        /// Collects the offsets of the full four-byte target in buffer, resuming each search 8
        /// bytes after the previous match, so a second match within 7 bytes of one already found is
        /// skipped. Starting at -8 makes the first search begin at 0. A match at 0 is kept but ends
        /// the search.
        /// </summary>
        private List<int> getTableValueIndexes(byte[] arrayToSearch)
        {
            List<int> trueResult = new List<int>();
            try
            {
                int startIndex = -8;
                while (startIndex + 8 < buffer.Length)
                {
                    startIndex = checkForArrayData32(arrayToSearch, startIndex + 8);
                    if (startIndex == 0)
                    {
                        trueResult.Add(startIndex);
                        break;
                    }
                    else if (startIndex <= 0)
                    {
                        break;
                    }
                    trueResult.Add(startIndex);
                }
            }
            catch
            {
            }
            return trueResult;
        }

        /// <summary>
        /// Like getTableValueIndexes but matching only two bytes. A match at 0 ends the search
        /// without being added, so callers only ever see positive offsets.
        /// </summary>
        private List<int> getIndexesForDescriptorBlock(byte[] arrayToSearch)
        {
            List<int> trueResult = new List<int>();
            int startIndex = -8;
            while (startIndex + 8 < buffer.Length)
            {
                startIndex = checkForArrayData(arrayToSearch, startIndex + 8);

                if (startIndex <= 0)
                {
                    break;
                }
                trueResult.Add(startIndex);
            }
            return trueResult;
        }

        /// <summary>
        /// PSTRepairArrayStructure is built from the first 8 bytes, and its arrayEntries sets how
        /// many entries are read from offset 8. Entries are 4 bytes wide in the 32-bit layout and 8
        /// bytes in the 64-bit one. arraySize comes from the static tableSize set by IsArrayData.
        /// The first block stored under a key is kept.
        /// </summary>
        public void ReadArrayBlockItems(
            byte[] arrayReader,
            long offsetItemIdentifier
            )
        {
            PSTRepairArrayBlocks arrayBlock = new PSTRepairArrayBlocks(true);
            byte[] arrBuffer = null;
            // This local hides the static chunk field of the same name. Only the 8-byte header
            // copy is used below.
            byte[] buffer = new byte[8];
            Buffer.BlockCopy(arrayReader, 0, buffer, 0, buffer.Length);
            PSTRepairArrayStructure structure = new PSTRepairArrayStructure(buffer);
            arrBuffer = new byte[structure.totalSize];

            if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
            {
                byte[] arrayReader1 = new byte[4];
                try
                {
                    // In the 32-bit layout a copy that runs past the array ends the loop through
                    // the catch, and the entries read so far are still stored.
                    for (int i = 0; i < structure.arrayEntries; ++i)
                    {
                        Buffer.BlockCopy(arrayReader, (i * 4) + 8, arrayReader1, 0, arrayReader1.Length);
                        int arrayItemValue = BitConverter.ToInt32(arrayReader1, 0);
                        arrayBlock.arrayItems.Add(arrayItemValue);
                    }
                }
                catch
                {
                }
                arrayBlock.arraySize = tableSize;
                if (!pstObj.PstArrayBlocks.ContainsKey(offsetItemIdentifier))
                    pstObj.PstArrayBlocks.Add(offsetItemIdentifier, arrayBlock);
            }
            else if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
            {
                byte[] arrayReader1 = new byte[8];

                for (int i = 0; i < structure.arrayEntries; ++i)
                {
                    Buffer.BlockCopy(arrayReader, (i * 8) + 8, arrayReader1, 0, arrayReader1.Length);
                    long arrayItemValue = BitConverter.ToInt64(arrayReader1, 0);
                    arrayBlock.arrayItems.Add(arrayItemValue);
                }
                arrayBlock.arraySize = tableSize;
                if (!pstObj.PstArrayBlocks.ContainsKey(offsetItemIdentifier))
                    pstObj.PstArrayBlocks.Add(offsetItemIdentifier, arrayBlock);
            }
        }

        /// <summary>
        /// Reads tableSize bytes at position + 64 - remainingBBytes, the start of a block of
        /// remainingBBytes bytes whose last slot begins at position. For example, position 4096 and
        /// remaining 128 with window 0 read from 4032. It returns null for an unknown readUsed or
        /// on any exception, including a copy that runs past the window.
        /// </summary>
        private byte[] ReturnArrayData(
            long position,
            int remainingBBytes,
            int tableSize
            )
        {
            try
            {
                byte[] array = new byte[tableSize];
                position += 64;
                long region = 0;

                if (_FullBlock.Length == __FullBlockSize)
                {
                    // End offset of the current window. Both branches compute the same value when
                    // _FullBlock has the full size.
                    region = (long)_FullBlock.Length * (_fullBlockCount + 1);
                }
                else
                {
                    region = (long)__FullBlockSize * (_fullBlockCount + 1);
                }

                long arrayOffset = position - remainingBBytes;

                if (readUsed == PSTRepairReadTypes.DiskRead)
                {

                    // Only the start of the range is compared with the window end. The window's
                    // start offset is subtracted to get an index into _FullBlock.
                    if (region > arrayOffset)
                    {
                        long positionDisk = position - (region - __FullBlockSize);

                        // When the offset inside the window is negative, the array is
                        // returned as all zeros.
                        if ((positionDisk - remainingBBytes) >= 0)
                        {
                            System.Buffer.BlockCopy(_FullBlock,
                                  (int)positionDisk - remainingBBytes, array,
                                  0, (int)array.Length);
                        }
                        return array;
                    }
                    else
                    {
                        fileObj.Read(ref array, (position) - remainingBBytes, array.Length);
                        return array;
                    }
                }
                else
                {

                    if (readUsed == PSTRepairReadTypes.FileRead)
                    {
                        if (region > arrayOffset)
                        {
                            long positionDisk = 0;
                            // In FileRead mode window 0 starts at file offset 0, so the position
                            // is used directly.
                            if (_fullBlockCount > 0)
                            {
                                positionDisk = position - (region - __FullBlockSize);
                            }
                            else
                            {
                                positionDisk = position;
                            }
                            if ((positionDisk - remainingBBytes) >= 0)
                            {
                                System.Buffer.BlockCopy(_FullBlock,
                                    (int)positionDisk - remainingBBytes, array,
                                    0, (int)array.Length);

                            }
                            return array;
                        }
                        else
                        {
                            // The shared reader's Position is saved and restored around the read
                            // so that the caller's sequential reading is not disturbed.
                            long oldPosition = PSTRepairReader.Reader.Position;
                            PSTRepairReader.Reader.Position = position;
                            PSTRepairReader.Reader.Read(ref array, (position) - remainingBBytes, array.Length);
                            PSTRepairReader.Reader.Position = oldPosition;
                            return array;
                        }
                    }
                    else
                    {
                        return null;
                    }

                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads tableSize bytes at position. The window is used only when position + tableSize
        /// ends before the window's end. Under DiskRead the fallback reads at position + posIncBy,
        /// and under FileRead the fallback ignores posIncBy. It returns null on an unknown readUsed
        /// or any exception.
        /// </summary>
        private byte[] ReturnBlockData(
            long position,
            int posIncBy,
            int tableSize
            )
        {
            try
            {
                byte[] array = new byte[tableSize];

                long region = 0;
                if (_FullBlock.Length == __FullBlockSize)
                {
                    region = (long)_FullBlock.Length * (_fullBlockCount + 1);
                }
                else
                {
                    region = (long)__FullBlockSize * (_fullBlockCount + 1);
                }
                long ending = (position + tableSize);
                if (readUsed == PSTRepairReadTypes.DiskRead)
                {

                    if (region > ending)
                    {
                        // Example: window 1 and position 4194400 give index 96 into _FullBlock.
                        long position1 = position - (region - __FullBlockSize);

                        System.Buffer.BlockCopy(_FullBlock,
                              (int)(position1), array,
                              0, (int)array.Length);
                        return array;
                    }
                    else
                    {
                        fileObj.Read(ref array, (position + posIncBy), array.Length);
                        return array;
                    }
                }
                else
                {
                    if (readUsed == PSTRepairReadTypes.FileRead)
                    {
                        if (region > ending)
                        {
                            long position1 = 0;
                            if (_fullBlockCount <= 0)
                                position1 = position;
                            else
                                position1 = position - (region - __FullBlockSize);

                            // An index past the window falls through to a read from
                            // PSTRepairReader.Reader.
                            if (position1 < _FullBlock.Length)
                            {
                                System.Buffer.BlockCopy(_FullBlock,
                                     (int)position1, array,
                                     0, (int)array.Length);
                                return array;
                            }
                        }

                        long oldPosition = PSTRepairReader.Reader.Position;
                        PSTRepairReader.Reader.Position = position;
                        PSTRepairReader.Reader.Read(ref array, (position), array.Length);
                        PSTRepairReader.Reader.Position = oldPosition;
                        return array;

                    }
                    else
                    {
                        return null;
                    }

                }
            }
            catch
            {
                return null;
            }
        }

        public void ReadLocalDescriptorBlockItems(
            byte[] array,
            long offsetItemIdentifier
            )
        {
            // The PSTRepairLocalDescriptorsReader constructor receives pstObj, the bytes and the
            // key, and the instance itself is not kept.
            PSTRepairLocalDescriptorsReader reader = new PSTRepairLocalDescriptorsReader(pstObj, array, offsetItemIdentifier);

        }

        /// <summary>
        /// The stored start is startOffset - fullBlockSize + 64, the block's first byte when its
        /// last slot begins at startOffset. For example, 8192 with a 128-byte block gives 8128. The
        /// size stored is the static lltype.
        /// </summary>
        public void ReadOtherBlockItem(
            int fullBlockSize,
            long startOffset,
            long offsetItemIdentifier
            )
        {
            PSTRepairOtherBlocks otherBlockItem = new PSTRepairOtherBlocks();
            otherBlockItem.startOffset = startOffset - fullBlockSize + 64;

            //if  ITEM ALREADY EXIST CHECK IF THEIR DATA VALUE IS SMALLER THEN REPLACE IT
            if (pstObj.PstOtherBlocks.ContainsKey(offsetItemIdentifier))
            {
                pstObj.PstOtherBlocks.TryGetValue(offsetItemIdentifier, out otherBlockItem);
                if (otherBlockItem.dataSize < lltype)
                {
                    pstObj.PstOtherBlocks.Remove(offsetItemIdentifier);
                    otherBlockItem.dataSize = lltype;
                    otherBlockItem.startOffset = startOffset - fullBlockSize + 64;
                    pstObj.PstOtherBlocks.Add(offsetItemIdentifier, otherBlockItem);
                }
            }
            else
            {
                otherBlockItem.dataSize = lltype;
                pstObj.PstOtherBlocks.Add(offsetItemIdentifier, otherBlockItem);
            }


        }

        /// <summary>
        /// Scans one 512-byte chunk starting at file offset position. Each 64-byte slot is tried as
        /// a local descriptor, an array and a table, and always as an other-block, and the chunk is
        /// then checked for allocation table markers.
        /// An index page (descriptor or offset block) holds no blocks and is not swept.
        /// </summary>
        public void ReadPSTBlocks(
            long position)
        {
            try
            {
                bool result = false;
                // Descriptor and offset index pages are not swept slot by slot, but the
                // allocation-table check below runs for every chunk.
                if (IsDescriptorBlock(buffer))
                    result = true;
                else if (IsOffsetBlock(buffer))
                    result = true;
                if (result == false)
                {
                    byte[] sourceByteReader = new byte[64];
                    // The loop index is the blockCounter field. Detectors that match move it
                    // forward, so slots inside a recognised block are not tested again.
                    for (blockCounter = 0; blockCounter < buffer.Length; blockCounter += 64)
                    {
                        Buffer.BlockCopy(buffer, blockCounter, sourceByteReader, 0, sourceByteReader.Length);
                        long lastVaue = position + blockCounter;
                        if (sourceByteReader != null)
                        {
                            // The first of these three detectors that matches ends the chain.
                            // IsOtherBlockFound still runs on the same slot and replaces lltype.
                            if (IsLocalDescriptorBlock(sourceByteReader, lastVaue))
                            {

                            }
                            else if (IsArrayData(sourceByteReader, lastVaue))
                            {

                            }
                            else if (IsBCTableBackwardCheck(sourceByteReader, lastVaue))
                            {

                            }
                            IsOtherBlockFound(sourceByteReader, lastVaue);
                        }
                    }
                }

                // An exception anywhere above ends the whole chunk through the catch, skipping its
                // remaining slots and this allocation check.
                IsAllocationTableFound(buffer);
            }
            catch
            {
            }
        }

        /// <summary>
        /// dataSize comes from the static lltype set by the calling detector. The first table
        /// recorded under a key is kept, and later ones are dropped.
        /// </summary>
        public void ReadTableItem(
            int fullBlockSize,
            long startOffset,
            PSTRepairEncryptionType type,
            long offsetItemIdentifier
            )
        {
            PSTRepairTableBlocks tableBlock = new PSTRepairTableBlocks();

            tableBlock.dataSize = lltype;
            tableBlock.startOffset = startOffset;
            tableBlock.encType = type;
            if (!pstObj.PstTableBlocks.ContainsKey(offsetItemIdentifier))
            {
                pstObj.PstTableBlocks.Add(offsetItemIdentifier, tableBlock);
            }

        }

        /// <summary>
        /// True for 0x4600 or any value that differs from it by a whole multiple of 0x1f0000, in
        /// either direction, since % keeps the sign. For example, 0x1f4600 passes and 0 fails.
        /// </summary>
        private bool Find32BitAllocationTable(long val)
        {
            if (val != 0x4600)
            {
                return (val - 0x4600) % 0x1f0000 == 0;
            }
            return true;
        }

        /// <summary>
        /// True for 0x4400 or any value that differs from it by a whole multiple of 0x3e000. For
        /// example, 0x42400 passes and 0 fails.
        /// </summary>
        private bool Find64BitAllocationTable(long val)
        {
            if (val != 0x4400)
            {
                return (val - 0x4400) % 0x3e000 == 0;
            }
            return true;
        }

        #endregion
    }
}
