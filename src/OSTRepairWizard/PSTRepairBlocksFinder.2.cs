using System;
using System.Collections.Generic;

namespace OSTRepairWizard
{
    /// <summary>
    /// Finds recognisable blocks in a raw mailbox file by probing 512-byte chunks and their 64-byte
    /// slots, and records hits in the dictionaries of the given PSTRepairReader. Much of its state
    /// is static and shared by every instance.
    /// </summary>
    public class PSTRepairBlocksFinder
    {
        /// <summary>
        /// Size of the window held in _FullBlock: 4 MiB. Window n covers offsets n*4194304 up to
        /// (n+1)*4194304.
        /// </summary>
        private const int __FullBlockSize = 4194304;

        private PSTRepairReader pstObj;

        /// <summary>
        /// Static, and set by IsArrayData. ReadArrayBlockItems stores it as the array size, so it
        /// must be set before that call.
        /// </summary>
        private static int tableSize;
        /// <summary>
        /// Static size of the block being probed. Detectors set it first, then ReadTableItem and
        /// ReadOtherBlockItem store it as dataSize.
        /// </summary>
        private static int lltype;
        PSTRepairTableType tableType = PSTRepairTableType.none;

        private PSTRepairReadTypes readUsed;

        #region New Changes For Multithreading

        OSTRepairWizard.RawReader.PSTRepairFileReader fileObj;

        /// <summary>
        /// The shared 512-byte chunk being scanned. The caller fills it before ReadPSTBlocks.
        /// </summary>
        public static byte[] buffer;
        /// <summary>
        /// The shared 4 MiB window. Reads that end inside it are served from memory.
        /// </summary>
        public static byte[] _FullBlock;
        /// <summary>
        /// Zero-based number of the window now held; the read helpers turn file offsets into window
        /// offsets with it.
        /// </summary>
        public static int _fullBlockCount;

        byte[] BBT = new byte[] { 0x84, 0x84, 0x00, 0x00 };   //BBT
        byte[] NBT = new byte[] { 0x83, 0x83, 0x00, 0x00 };   //NBT
        byte[] DescriptorBlock = new byte[] { 0x81, 0x81 };
        byte[] OffsetBlock = new byte[] { 0x80, 0x80 };
        /// <summary>
        /// Compared with the first four bytes of the chunk by CheckPSTFileType.
        /// </summary>
        byte[] encryption = new byte[] { 0x21, 0x42, 0x44, 0x4e };
        public bool isPSTFileFound = false;
        public long lastAllocationTableValue = 0;
        public bool allocationTableFlag = false;

        /// <summary>
        /// Byte offset of the current slot. Detectors add (block size - 64), so the loop's +64
        /// lands just past the recognised block.
        /// </summary>
        int blockCounter = 0;
        
        #endregion

        /// <summary>
        /// Allocates the static window and chunk, replacing the arrays any other instance uses.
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
            // The length equals __FullBlockSize, so the read helpers take the plain multiplication
            // branch.
            _FullBlock = new byte[__FullBlockSize];
            buffer = new byte[512];
        }

        /// <summary>
        /// Nulls the shared buffers and resets the window count for every instance. Scans still
        /// running then find nothing inside their catch blocks.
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
        /// Reads a newer-layout array block at offsetItemIdentifier and records it when the trailer
        /// type equals the expected byte count and its size is positive and even.
        /// </summary>
        private bool ReadPST64BitArrayBlocks(int arrayLength, long offsetItemIdentifier, int itemSize)
        {
            bool retVal;

            byte[] arrayReader = new byte[arrayLength];

            arrayReader = ReturnBlockData(offsetItemIdentifier, 0, arrayReader.Length);
            // The trailer is the last 16 bytes: type at offset 0, size at offset 8.
            int arrayOffset = arrayReader.Length - 16;
            int arrayType = BitConverter.ToInt16(arrayReader, arrayOffset);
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
        /// Older-layout twin: the trailer is the last 16 bytes, with the type at offset 4.
        /// </summary>
        private bool ReadPST32BitArrayBlocks(int arrayLength, long offsetItemIdentifier, int itemSize)
        {
            bool retVal;

            byte[] arrayReader = new byte[arrayLength];

            arrayReader = ReturnBlockData(offsetItemIdentifier, 0, arrayReader.Length);
            // With a length of 64, the type is read at byte 52 and the size at byte 56.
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
        /// Reads the 16 bytes ending at the block end and accepts the block as Compressed when the
        /// type equals lltype. The passed arrayReader is overwritten.
        /// </summary>
        private bool ReadSmallBDataBlockItems64Bit(long offsetItemIdentifier, int fullBlockSize, byte[] arrayReader)
        {
            bool retVal;
            try
            {
                arrayReader = new byte[16];

                // Example: block at 4096, size 128 -> bytes 4208 to 4223.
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
        /// Older-layout encoded table probe. It decodes the first four bytes, classifies the table,
        /// then matches the computed length against lltype.
        /// </summary>
        private bool ReadBDataBlockItems(
            long offsetItemIdentifier, int fullBlockSize, int itemSize)
        {
            bool retVal;
            try
            {
                byte[] arrayReader = new byte[4];

                // Reads the first four bytes of the block whose last slot is at
                // offsetItemIdentifier.
                arrayReader = ReturnArrayData(offsetItemIdentifier, fullBlockSize, 4);

                int byteCount;
                if (arrayReader != null)
                {
                    // The bytes must be decoded before BitConverter reads them.
                    PSTRepairCompressedPST.DecodeHighlyEncryptedArray(arrayReader, (uint)itemSize, 0);
                    byteCount = BitConverter.ToInt16(arrayReader, 0);
                    if (byteCount > 0 && byteCount < arrayReader.Length)
                    {
                        PSTRepairEncryptionType result = SetTableType(arrayReader);
                        if (tableType == PSTRepairTableType._BC || tableType == PSTRepairTableType._7C)
                        {

                            // Reads two bytes at byteCount from the block start. Example: block
                            // size 128, byteCount 20 -> start + 20.
                            arrayReader = ReturnArrayData(offsetItemIdentifier, fullBlockSize - byteCount, 2);
                            PSTRepairCompressedPST.DecodeHighlyEncryptedArray(arrayReader, (uint)itemSize, byteCount);
                            // Length = byteCount + (n+1)*2 + 4. Example: 20 + 8 + 4 = 32 must
                            // equal lltype.
                            if ((byteCount + ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2 + 2) == lltype)
                            {
                                // The recorded start is slot + 64 - block size, the block's first
                                // byte.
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
        /// Older-layout simple check against the 12-byte trailer at the block end.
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
                    // Skips the scan past this block.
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
        /// Reads an older-layout local descriptor block and passes it on when the trailer type
        /// matches itemSize.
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
        /// Newer-layout local descriptor probe, with the type at trailer offset 0.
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
        /// Newer-layout simple table check, whose trailer size field is 64-bit and must be positive
        /// and even.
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
                // Used as the dictionary key by ReadTableItem; the stored size comes from lltype.
                long dataSize = BitConverter.ToInt64(arrayReader, arrayOffsetSmall + 8);

                if (type == lltype && dataSize % 2 == 0 && dataSize > 0)
                {
                    ReadTableItem(fullBlockSize,
                        offsetItemIdentifier,
                        PSTRepairEncryptionType.Simple,
                        dataSize);
                    // Advances past the block; the loop adds the final 64.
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
        /// Newer-layout compressed probe. The byte count must be below the block size and the final
        /// length must be in 1..8176.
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

                arrayReader = ReturnArrayData(offsetItemIdentifier, fullBlockSize, 4);
                PSTRepairCompressedPST.DecodeHighlyEncryptedArray(arrayReader, (uint)itemSize, 0);
                int byteCount = BitConverter.ToInt16(arrayReader, 0);


                // Tested against fullBlockSize, so any offset within the block passes.
                if (byteCount > 0 && byteCount < fullBlockSize)
                {
                    PSTRepairEncryptionType result = SetTableType(arrayReader);
                    if (tableType == PSTRepairTableType._BC || tableType == PSTRepairTableType._7C)
                    {
                        arrayReader = ReturnArrayData(offsetItemIdentifier, fullBlockSize - byteCount, 2);
                        PSTRepairCompressedPST.DecodeHighlyEncryptedArray(arrayReader, (uint)itemSize, byteCount);

                        // Example: byteCount 40 and n 5 -> 40 + 12 + 4 = 56.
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
        /// Older-layout compressed check: reads 16 bytes and parses the last 12 as the trailer.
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
                // The type is at bytes 4-5 and the size at bytes 8-11 of the read.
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
        /// Rounds content plus the 12-byte older trailer up to a multiple of 64. Example: 100 -&gt;
        /// 112 -&gt; 128; 52 -&gt; 64. Values of zero or below are returned unchanged.
        /// </summary>
        private int getNextMultilpe(int value)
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
        /// Rounds with the 16-byte newer trailer. Example: 100 -&gt; 116 -&gt; 128; 48 -&gt; 64.
        /// </summary>
        private int getNextMultilpe1(int value)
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
        /// Classifies a table from bytes 2 and 3 and stores the result in tableType, which callers
        /// test afterwards. Unknown pairs reset it to none.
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
        /// True only when the chunk's first four bytes equal the encryption array. A null chunk
        /// throws here.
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
        /// Returns the index where all of targetBytes match at or after startIndex, or -1,
        /// including on any exception.
        /// </summary>
        private int checkForArrayData32(byte[] targetBytes, int startIndex)
        {
            int returnIndex;
            try
            {
                int i = 0;
                while (i + 8 < buffer.Length)
                {
                    // IndexOf jumps straight to the next candidate first byte.
                    i = Array.IndexOf(buffer, targetBytes[0], startIndex);
                    if (i == -1)
                    {
                        return -1;
                    }
                    if (i + 3 < buffer.Length)
                    {
                        bool flag = checkForBBTBytes(targetBytes, i);
                        if (flag == true)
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
        /// Compares targetBytes[1..]; the caller has matched byte 0 and ensured that four bytes
        /// fit.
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
        /// Two-byte version of checkForArrayData32.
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
        /// Looks for allocation table markers and sets the global layout from them. It returns the
        /// matching value, or 0 when none is found or on an exception.
        /// </summary>
        public int IsAllocationTableFound(
            byte[] array
            )
        {
            int returnValue;
            try
            {

                // BBT markers are tried first; NBT is searched only when the chunk has none.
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
                            // Offset +4 means the older layout and +8 the newer. Both use the same
                            // Find64BitAllocationTable test here.
                            int blockSize = BitConverter.ToInt32(localDescriptorFoundBytes, 0);
                            bool FoundAllocationTableValue = Find64BitAllocationTable(blockSize);
                            if (FoundAllocationTableValue == true)
                            {
                                // PstType is static, so this affects every instance.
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
                    // For NBT, +4 is tried first and +8 only on failure.
                    allocationTablePositions = getTableValueIndexes(NBT);
                    for (int i = 0; i < allocationTablePositions.Count; i++)
                    {
                        if (allocationTablePositions[i] + 8 < array.Length)//data lenth
                        {
                            // set source position
                            Buffer.BlockCopy(array, allocationTablePositions[i] + 4,
                                localDescriptorFoundBytes, 0, localDescriptorFoundBytes.Length);
                            int blockSize = BitConverter.ToInt32(localDescriptorFoundBytes, 0);
                            // Example: 0x1F4600 passes this test, as does 0x4600.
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
        /// Checks for a 0x01 0x01 slot with 1..1019 items and a size of at least 64, then reads the
        /// array for the current layout. It returns false when the layout is not set.
        /// </summary>
        public bool IsArrayData(
            byte[] array,
            long position)
        {
            bool retValue;
            if (array[0] == 0x01 && array[1] == 0x01)
            {
                int itemCount = BitConverter.ToInt16(array, 2);
                // Stored statically even when the checks below fail.
                tableSize = BitConverter.ToInt32(array, 4);
                if (tableSize >= 64 && itemCount < 1020 && itemCount > 0)
                {
                    if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                    {
                        // Example: 10 items -> 88 -> 128 bytes.
                        int multiplier1 = itemCount * 8 + 8;
                        int multiplier = getNextMultilpe1(multiplier1);
                        if (ReadPST64BitArrayBlocks(
                            multiplier,
                            position,
                            multiplier1))//size of itemSize
                        {
                            // Example: 128 - 64 = 64, plus the loop's 64, skips the whole block.
                            blockCounter += multiplier - 64;
                            retValue = true;
                            return retValue;
                        }
                    }
                    else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                    {
                        // Example: 10 items -> 48 -> 64, so nothing is skipped.
                        int multiplier1 = itemCount * 4 + 8;
                        int multiplier = getNextMultilpe(multiplier1);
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
        /// Treats the slot as the start of a table block, derives lltype from the table's offsets,
        /// and confirms it against the trailer. There are three encodings per layout.
        /// </summary>
        public bool IsBCTableBackwardCheck(
            byte[] arrayObj1,
            long position
            )
        {
            bool retValue;
            byte[] bCTableArray = new byte[arrayObj1.Length];

            Array.Copy(arrayObj1, 0, bCTableArray, 0, bCTableArray.Length);

            // Also sets tableType, which the compressed probes depend on.
            PSTRepairEncryptionType tableTypeReturn = SetTableType(bCTableArray);
            int bCOffset = 0;

            // ReadPSTBlocks always passes 64-byte slots.
            if (bCTableArray.Length == 64)
            {
                if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    if (tableTypeReturn == PSTRepairEncryptionType.Simple)
                    {
                        // The first 16-bit value is an offset within the block, limited to
                        // 1..8176.
                        int decryptionFactor = BitConverter.ToInt16(bCTableArray, bCOffset);
                        bCOffset += 2;
                        if (decryptionFactor <= 8176
                            && decryptionFactor > 0)
                        {
                            // Reads the 16-bit count at that offset from the block start.
                            byte[] arrayReader = ReturnBlockData(position + decryptionFactor, 0, 2);
                            bCOffset = arrayReader.Length - 2;

                            // Example: count 3 -> 10; offset 100 -> lltype 112 -> block size 128.
                            int multiplier = ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2;
                            lltype = decryptionFactor + 2 + multiplier;
                            if (lltype <= 8176
                               && lltype > 0)
                            {
                                int multiplier1 = getNextMultilpe1(lltype);
                                if (ReadSmallBDataBlockItems(position, multiplier1))
                                {
                                    retValue = true;
                                    return retValue;
                                }
                            }
                        }
                    }
                    else if (tableTypeReturn == PSTRepairEncryptionType.Compressed)
                    {

                        // Compressed tables take lltype from this slot's own 16-byte trailer.
                        bCOffset = bCTableArray.Length - 16;
                        lltype = BitConverter.ToInt16(bCTableArray, bCOffset);
                        if (lltype <= 8176
                        && lltype >= 64)
                        {
                            // This value becomes ReadCompress's itemSize and the record key.
                            long blockLength = BitConverter.ToInt64(bCTableArray, bCOffset + 8);
                            if (blockLength % 2 == 0 && blockLength > 0)
                            {
                                int multiplier1 = getNextMultilpe1(lltype);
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

                        // The first four bytes are decoded before the offset is read.
                        int decryptionFactor = (BitConverter.ToInt16(PSTRepairCompressedPST.ReturnUnEncryptedArray(bCTableArray1, 0, 1), 0));
                        if (decryptionFactor > 0)
                        {
                            byte[] arrayReader = ReturnBlockData(position + decryptionFactor, 0, 2);
                            bCOffset = arrayReader.Length - 2;
                            arrayReader = PSTRepairCompressedPST.ReturnUnEncryptedArray(arrayReader, 0, 1);
                            int multiplier = ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2;
                            lltype = decryptionFactor + 2 + multiplier;
                            if (lltype < 8176
                                && lltype > 0)
                            {
                                int multiplier1 = getNextMultilpe1(lltype);
                                if (ReadSmallBDataBlockItems64Bit(position,
                                   multiplier1,
                                   arrayReader))
                                {
                                    // The helper does not advance the scan, so it is done here.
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
                            // Older-layout simple branch: limit 8180, sized with the 12-byte
                            // trailer.
                            byte[] arrayReader = ReturnBlockData(position + decryptionFactor, 0, 2);
                            bCOffset = arrayReader.Length - 2;

                            int multiplier = ((BitConverter.ToInt16(arrayReader, 0) + 1) * 2) + 2;
                            lltype = decryptionFactor + 2 + multiplier;
                            if (lltype <= 8180
                                && lltype > 0)
                            {
                                int multiplier1 = getNextMultilpe(lltype);
                                if (ReadSmallBDataBlockItemsSimple(position, multiplier1, arrayReader))
                                {
                                    retValue = true;
                                    return retValue;
                                }
                            }
                        }
                    }
                    else if (tableTypeReturn == PSTRepairEncryptionType.Compressed)
                    {
                        // Older trailer: the last 12 bytes, type at 52, size at 56.
                        bCOffset = bCTableArray.Length - 12;
                        lltype = BitConverter.ToInt16(bCTableArray, bCOffset);
                        if (lltype <= 8180 &&
                            lltype >= 64)
                        {
                            int blockLength = BitConverter.ToInt32(bCTableArray, bCOffset + 4);
                            if (blockLength % 2 == 0 && blockLength > 0)
                            {
                                int multiplier1 = getNextMultilpe(lltype);
                                // Passes the trailer offset, 52, as itemSize.
                                if (ReadBDataBlockItems(position, multiplier1, bCOffset))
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

                        // Decodes the first four bytes before the offset is read.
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
                                int multiplier1 = getNextMultilpe(lltype);
                                if (ReadSmallBDataBlockItemsCompressed(position, multiplier1, arrayReader))
                                {
                                    // Skips the remainder of the block.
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
        /// When 0x81 0x81 occurs in the chunk after its start, the chunk is tried as a newer-layout
        /// and then an older-layout index node. Items are read only from leaves.
        /// </summary>
        public bool IsDescriptorBlock(
            byte[] array)
        {
            // The search uses the shared chunk, while parsing uses array; ReadPSTBlocks passes the
            // same chunk.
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
                        // Newer-layout non-leaf nodes are still reported, but no items are read.
                        return true;
                    }
                }
                // Older-layout nodes are accepted only at level 0.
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
        /// A slot starting with 0x02 and a positive count is read as a local descriptor block. Any
        /// exception yields false.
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

                            // 24-byte entries plus 8, and the field at offset 4 must be zero.
                            // Example: 3 items -> 80 -> 128.
                            int multiplier1 = itemCount * 24 + 8;
                            if (BitConverter.ToInt32(array, 4) == 0 && multiplier1 <= 8176)
                            {
                                int multiplier = getNextMultilpe1(multiplier1);
                                if (ReadPST64BitBDataBlocks(
                                    position,
                                    multiplier,
                                    multiplier1))
                                    //size of itemSize
                                {
                                    // Skips the rest of the block.
                                    blockCounter += multiplier - 64;
                                    return true;
                                }
                            }
                        }
                        else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                        {

                            // 12-byte entries plus 4. Example: 3 items -> 40 -> 64.
                            int multiplier1 = itemCount * 12 + 4;
                            if (multiplier1 <= 8180 && multiplier1 > 0)
                            {
                                int multiplier = getNextMultilpe(multiplier1);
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

        /// <summary>
        /// Accepts an index node only when 0x80 0x80 is at byte 496 or 500 of the chunk.
        /// </summary>
        public bool IsOffsetBlock(
            byte[] array
            )
        {
            List<int> foundOffsetBlockPositions = getIndexesForDescriptorBlock(OffsetBlock);
            for (int i = 0; i < foundOffsetBlockPositions.Count; i++)
            {
                // Hits elsewhere are ignored.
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
        /// Reads a block trailer at the slot's end and records an other-block when the fields look
        /// valid and the block starts at or after the last offset found.
        /// </summary>
        public bool IsOtherBlockFound(
            byte[] array,
            long position)
        {
            if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
            {
                // Newer trailer: size at 48, signature at 50, id at 56, and zero at 60.
                int startIndex = (array.Length - 16);
                lltype = BitConverter.ToInt16(array, startIndex);
                int blockSignature = BitConverter.ToInt32(array, startIndex + 2);
                int multiplier1 = BitConverter.ToInt32(array, startIndex + 8);
                int endIndex = BitConverter.ToInt32(array, startIndex + 12);
                if (lltype >= 64 && lltype <= 8176 &&
                    multiplier1 % 2 == 0 && multiplier1 > 0 &&
                    blockSignature != 0 && endIndex == 0)
                {
                    // Blocks beginning before the last offset found are skipped.
                    if ((position - lltype) >= pstObj.LastOffsetFound)
                    {
                        int multiplier = getNextMultilpe1(lltype);
                        ReadOtherBlockItem(multiplier, position, multiplier1);
                        return true;
                    }

                }

            }
            else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
            {
                // Older trailer: the last 12 bytes, with a nonzero field at 60.
                int startIndex = (array.Length - 12);
                lltype = BitConverter.ToInt16(array, startIndex);
                int blockSignature = BitConverter.ToInt32(array, startIndex + 2);
                int multiplier1 = BitConverter.ToInt32(array, startIndex + 4);
                int endIndex = BitConverter.ToInt32(array, startIndex + 8);
                if (lltype >= 48 && lltype <= 8180 &&
                    multiplier1 % 2 == 0 && multiplier1 > 0 &&
                    blockSignature != 0 && endIndex != 0)
                {
                    if ((position - lltype) >= pstObj.LastOffsetFound)
                    {
                        int multiplier = getNextMultilpe(lltype);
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
        /// Sets isPSTFileFound when the header bytes match; nothing is reset otherwise.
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
        /// Lists every index of a four-byte pattern, continuing 8 bytes past each hit.
        /// </summary>
        private List<int> getTableValueIndexes(byte[] arrayToSearch)
        {
            List<int> trueResult = new List<int>();
            try
            {
                // -8 makes the first search start at 0.
                int startIndex = -8;
                while (startIndex + 8 < buffer.Length)
                {
                    startIndex = checkForArrayData32(arrayToSearch, startIndex + 8);
                    // A hit at 0 is recorded and stops the search.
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
        /// A hit at index 0 stops this search without being recorded.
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
        /// Collects the entries after the 8-byte array header and stores them under
        /// offsetItemIdentifier, keeping the first record per key.
        /// </summary>
        public void ReadArrayBlockItems(
            byte[] arrayReader,
            long offsetItemIdentifier
            )
        {
            PSTRepairArrayBlocks arrayBlock = new PSTRepairArrayBlocks(true);
            byte[] arrBuffer = null;
            byte[] buffer = new byte[8];
            Buffer.BlockCopy(arrayReader, 0, buffer, 0, buffer.Length);
            PSTRepairArrayStructure structure = new PSTRepairArrayStructure(buffer);
            arrBuffer = new byte[structure.totalSize];

            // 4-byte entries; entries past the data end are dropped by the catch.
            if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
            {
                byte[] arrayReader1 = new byte[4];
                try
                {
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
                // An existing key keeps its earlier block.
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
        /// Reads tableSize bytes starting remainingBBytes before the end of the slot at position,
        /// from the window or the file. It returns null on failure.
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

                // Example: position 1000, remaining 128 -> reads from 936.
                position += 64;
                long region = 0;

                // region is the offset just past the window. Example: window 2 -> 12582912.
                if (_FullBlock.Length == __FullBlockSize)
                {
                    region = (long)_FullBlock.Length * (_fullBlockCount + 1);
                }
                else
                {
                    region = (long)__FullBlockSize * (_fullBlockCount + 1);
                }

                // The absolute start used for the window test.
                long arrayOffset = position - remainingBBytes;

                if (readUsed == PSTRepairReadTypes.DiskRead)
                {

                    if (region > arrayOffset)
                    {
                        // Example: 9000000 - 8388608 = 611392.
                        long positionDisk = position - (region - __FullBlockSize);

                        // An offset of zero or below leaves the array all zeros.
                        if ((positionDisk - remainingBBytes) > 0)
                        {
                            System.Buffer.BlockCopy(_FullBlock,
                                  (int)positionDisk - remainingBBytes, array,
                                  0, (int)array.Length);
                        }
                        return array;
                    }
                    else
                    {
                        // A start beyond the window is read from the file.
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
                            // Window 0 starts at 0.
                            if (_fullBlockCount > 0)
                            {
                                positionDisk = position - (region - __FullBlockSize);
                            }
                            else
                            {
                                positionDisk = position;
                            }
                            if ((positionDisk - remainingBBytes) > 0)
                            {
                                System.Buffer.BlockCopy(_FullBlock,
                                    (int)positionDisk - remainingBBytes, array,
                                    0, (int)array.Length);

                            }
                            return array;
                        }
                        else
                        {
                            // The shared reader's position is restored after the read.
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
        /// Reads tableSize bytes at position, from the window when the read ends before region and
        /// from the file otherwise. It returns null on failure.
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
                // Example: window 0 -> region 4194304.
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

                    // A read crossing the window end goes to the file.
                    if (region > ending)
                    {
                        // A position before the window gives a negative offset, which throws into
                        // the catch.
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
                            // Window 0 needs no subtraction.
                            if (_fullBlockCount <= 0)
                                position1 = position;
                            else
                                position1 = position - (region - __FullBlockSize);

                            // Offsets outside the window fall through to the file read.
                            if (position1 < _FullBlock.Length)
                            {
                                System.Buffer.BlockCopy(_FullBlock,
                                     (int)position1, array,
                                     0, (int)array.Length);
                                return array;
                            }
                        }

                        // The shared reader's position is saved and restored.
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

        /// <summary>
        /// The reader records the items as it is constructed.
        /// </summary>
        public void ReadLocalDescriptorBlockItems(
            byte[] array,
            long offsetItemIdentifier
            )
        {
            PSTRepairLocalDescriptorsReader reader = new PSTRepairLocalDescriptorsReader(pstObj, array, offsetItemIdentifier);

        }

        /// <summary>
        /// Records an other-block by id, starting at slot - block size + 64.
        /// </summary>
        public void ReadOtherBlockItem(
            int fullBlockSize,
            long startOffset,
            long offsetItemIdentifier
            )
        {
            PSTRepairOtherBlocks otherBlockItem = new PSTRepairOtherBlocks();
            // Example: 10240 - 128 + 64 = 10176.
            otherBlockItem.startOffset = startOffset - fullBlockSize + 64;

            //if  ITEM ALREADY EXIST CHECK IF THEIR DATA VALUE IS SMALLER THEN REPLACE IT
            if (pstObj.PstOtherBlocks.ContainsKey(offsetItemIdentifier))
            {
                pstObj.PstOtherBlocks.TryGetValue(offsetItemIdentifier, out otherBlockItem);
                // For a repeated id, the larger size wins; ties keep the old entry.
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
        /// Scans one 512-byte chunk at file offset position, probing each 64-byte slot, then checks
        /// for allocation table markers.
        /// </summary>
        public void ReadPSTBlocks(
            long position)
        {
            try
            {
                bool result = false;
                if (IsDescriptorBlock(buffer))
                    result = true;
                else if (IsOffsetBlock(buffer))
                    result = true;
                // The slot sweep runs regardless; the index checks above stay for their side
                // effects.
                result = false;
                if (result == false)
                {
                    byte[] sourceByteReader = new byte[64];
                    // blockCounter is a field, so the detectors can skip consumed slots.
                    for (blockCounter = 0; blockCounter < buffer.Length; blockCounter += 64)
                    {
                        Buffer.BlockCopy(buffer, blockCounter, sourceByteReader, 0, sourceByteReader.Length);
                        long lastVaue = position + blockCounter;
                        if (sourceByteReader != null)
                        {
                            if (IsLocalDescriptorBlock(sourceByteReader, lastVaue))
                            {

                            }
                            else if (IsArrayData(sourceByteReader, lastVaue))
                            {

                            }
                            else if (IsBCTableBackwardCheck(sourceByteReader, lastVaue))
                            {

                            }
                            // Runs for every slot, even one another detector matched.
                            IsOtherBlockFound(sourceByteReader, lastVaue);
                        }
                    }
                }

                // Called to set the layout type; the return value is ignored.
                IsAllocationTableFound(buffer);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a table block keyed by offsetItemIdentifier, sized from lltype. The first record
        /// per key is kept.
        /// </summary>
        public void ReadTableItem(
            int fullBlockSize,
            long startOffset,
            PSTRepairEncryptionType type,
            long offsetItemIdentifier
            )
        {
            PSTRepairTableBlocks tableBlock = new PSTRepairTableBlocks();

            // lltype must hold this block's size at this point.
            tableBlock.dataSize = lltype;
            tableBlock.startOffset = startOffset;
            tableBlock.encType = type;
            // A duplicate key keeps its earlier entry.
            if (!pstObj.PstTableBlocks.ContainsKey(offsetItemIdentifier))
            {
                pstObj.PstTableBlocks.Add(offsetItemIdentifier, tableBlock);
            }

        }



        /// <summary>
        /// True for 0x4600 and values 0x1f0000 apart from it. Example: 0x3E4600.
        /// </summary>
        private bool Find32BitAllocationTable(long val)
        {
            if (!(val == 0x4600))
            {
                // Values below 0x4600 pass only when the difference is an exact multiple.
                return (val - 0x4600) % 0x1f0000 == 0;
            }
            return true;
        }

        /// <summary>
        /// True for 0x4400 and values 0x3e000 apart from it. Example: 0x42400.
        /// </summary>
        private bool Find64BitAllocationTable(long val)
        {
            if (!(val == 0x4400))
            {
                return (val - 0x4400) % 0x3e000 == 0;
            }
            return true;
        }

        #endregion
    }
}
