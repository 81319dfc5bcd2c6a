/*
 * Gathers data that a PST file spreads over several blocks into one byte buffer, for both 32-bit
 * and 64-bit layouts, chosen by the static PSTRepairReader.PstType. The constructor reads an
 * 8-byte array header followed by 4- or 8-byte offsets, resolves each offset to an item through
 * the PST object, and concatenates the items' file data into dataArray. The ReadArrayData
 * overloads instead look offsets up in PstArrayBlocks and PstOtherBlocks, clear the lowest bit of
 * each offset, decrypt every block with ReturnUnEncryptedArray, and join the results. The heap
 * readers decide between a level-2 list of offsets and the flat layout, and rewind the input when
 * the header is not level 2.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using OSTRepairWizard.RawReader;

#endregion Using Directives

namespace OSTRepairWizard
{
    /// <summary>
    /// Contains methods to show the array data
    /// </summary>
    public class PSTRepairArrayReader
    {
        /// <summary>
        /// To read 32 bit and 64 bit array data
        /// </summary>
        /// <param name="pstObj">Pass the pst file object</param>
        /// <param name="arrayObj">Pass the array data object</param>
        public PSTRepairArrayReader(PSTRepairReader pstObj, PSTRepairArrayManipulation arrayObj)
        {
            // Created here so Read64BitArrayStructure, which appends without creating a list, has
            // one to fill.
            offSetValues = new List<long>();

            // If PstType is neither value, nothing is read and dataArray stays null.
            if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                Read64BitArrayStructure(PSTRepairReader.Reader, arrayObj, ref pstObj);

            else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                Read32BitArrayStructure(PSTRepairReader.Reader, arrayObj, ref pstObj);
        }


        /// <summary>
        /// Default constructor
        /// </summary>
        public PSTRepairArrayReader()
        {
        }


        /// <summary>
        /// Filled by the constructor; its size comes from the header's totalSize.
        /// </summary>
        public byte[] dataArray;

        /// <summary>
        /// Checks whether the data is array data
        /// </summary>
        /// <param name="array">Pass the data</param>
        /// <returns>Returns true if the data is array data</returns>
        public static bool IsArrayData(byte[] array)
        {
            // At least two bytes are needed for the check below.
            if (array == null || array.Length <= 1)
                return false;

            // The first byte must be 1 and the second must be 1 or 2.
            return array[0] == 1 && (array[1] == 1 || array[1] == 2);
        }


        /// <summary>
        /// Read 32 bit array structure
        /// </summary>
        /// <param name="reader">Pass the reader</param>
        /// <param name="arrayObj">Pass the object</param>
        /// <param name="pstObj">Pass the pst object</param>
        public void Read32BitArrayStructure(PSTRepairFileReader reader, PSTRepairArrayManipulation arrayObj,
                                            ref PSTRepairReader pstObj)
        {
            // first get the header
            var arrayHeader = ReadArrayHeader(arrayObj.ReadBytes(8));

            // get the total number of items
            offSetValues = new List<long>();
            // arrayEntries sets how many 4-byte offsets follow the 8-byte header.
            for (int i = 0; i < arrayHeader.arrayEntries; i++)
                offSetValues.Add(BitConverter.ToInt32(arrayObj.ReadBytes(4), 0));

            var itemIndexList = new List<_32Bit_OffsetItem>();
            for (int i = 0; i < offSetValues.Count; i++)
            {
                _32Bit_OffsetItem offSetItem = pstObj.Get32BitOffsetItem((int)offSetValues[i]);
                // Items whose identifier is not positive are left out and contribute no bytes.
                if (offSetItem.identifier > 0)
                    itemIndexList.Add(offSetItem);
            }

            // Items are copied back to back in list order. Their sizes must add up to no more than
            // totalSize, or BlockCopy throws.
            dataArray = new byte[arrayHeader.totalSize];
            int step = 0;
            for (int i = 0; i < itemIndexList.Count; i++)
            {
                _32Bit_OffsetItem offSetItem = itemIndexList[i];
                // Reads straight from the file at the item's dataOffset, with no decryption step.
                byte[] array = ReadOffsetItemData(ref reader, offSetItem.dataOffset, itemIndexList[i].size);

                System.Buffer.BlockCopy(array, 0, dataArray, step, array.Length);
                step += array.Length;
            }
        }


        /// <summary>
        /// Reads the 8-byte header. A level-2 header is followed by arrayEntries 4-byte offsets,
        /// which are returned. Any other level gives an empty list.
        /// </summary>
        private List<long> Read32BitHeap(PSTRepairArrayManipulation arrayObj, PSTRepairReader pstObj)
        {
            var arrayHeader = new PSTRepairArrayStructure(arrayObj.ReadBytes(8));
            var arrayValues = new List<long>();
            if (arrayHeader.level != 2)
            {
                // Rewinds so the caller's flat path can read the same header again from the start.
                arrayObj.Position = 0;
                return arrayValues;
            }

            // Set only when a level-2 header is found.
            _hasMoreThanOneHeap = true;
            var value = new byte[4];
            for (int i = 0; i < arrayHeader.arrayEntries; i++)
            {
                value = arrayObj.ReadBytes(value.Length);
                arrayValues.Add(System.BitConverter.ToInt32(value, 0));
            }

            return arrayValues;
        }


        /// <summary>
        /// To read 64 bit array structure
        /// </summary>
        /// <param name="reader">Pass the reader</param>
        /// <param name="arrayObj">Pass the array object</param>
        /// <param name="pstObj">Pass the pst data</param>
        public void Read64BitArrayStructure(PSTRepairFileReader reader, PSTRepairArrayManipulation arrayObj,
                                            ref PSTRepairReader pstObj)
        {
            // first get the header
            var arrayHeader = ReadArrayHeader(arrayObj.ReadBytes(8));

            // get the total number of items
            for (int i = 0; i < arrayHeader.arrayEntries; i++)
                offSetValues.Add(BitConverter.ToInt64(arrayObj.ReadBytes(8), 0));

            // Same flow as the 32-bit version, but each offset is 8 bytes and resolved with
            // Get64BitOffsetItem.
            var itemIndexList = new List<_64Bit_OffsetItem>();
            for (int i = 0; i < offSetValues.Count; i++)
            {
                _64Bit_OffsetItem offSetItem = pstObj.Get64BitOffsetItem(offSetValues[i]);
                if (offSetItem.identifier > 0)
                    itemIndexList.Add(offSetItem);
            }

            dataArray = new byte[arrayHeader.totalSize];
            int step = 0;
            for (int i = 0; i < itemIndexList.Count; i++)
            {
                _64Bit_OffsetItem offSetItem = itemIndexList[i];
                byte[] array = ReadOffsetItemData(ref reader, offSetItem.dataOffset, itemIndexList[i].size);

                System.Buffer.BlockCopy(array, 0, dataArray, step, array.Length);
                step += array.Length;
            }
        }


        /// <summary>
        /// 64-bit twin of Read32BitHeap: a level-2 header yields arrayEntries 8-byte offsets, and
        /// any other level rewinds to 0 and returns an empty list.
        /// </summary>
        private List<long> Read64BitHeap(PSTRepairArrayManipulation arrayObj, PSTRepairReader pstObj)
        {
            var arrayHeader = new PSTRepairArrayStructure(arrayObj.ReadBytes(8));
            var arrayValues = new List<long>();
            if (arrayHeader.level != 2)
            {
                arrayObj.Position = 0;
                return arrayValues;
            }

            _hasMoreThanOneHeap = true;
            var value = new byte[8];
            for (int i = 0; i < arrayHeader.arrayEntries; i++)
            {
                value = arrayObj.ReadBytes(value.Length);
                arrayValues.Add(System.BitConverter.ToInt64(value, 0));
            }

            return arrayValues;
        }


        /// <summary>
        /// To read the array data
        /// </summary>
        /// <param name="_pstObj">Pass the pst data object</param>
        /// <param name="_arrayBlock">Pass the array block</param>
        /// <returns>Returns the array data</returns>
        public byte[] ReadArrayData(PSTRepairReader _pstObj, PSTRepairArrayBlocks _arrayBlock)
        {
            // arraySize fixes the result length. Offsets found in neither dictionary add no bytes,
            // so their part stays zero at the end.
            byte[] currArray = new byte[_arrayBlock.arraySize];
            int step = 0;
            for (int i = 0; i < _arrayBlock.arrayItems.Count; i++)
            {
                PSTRepairArrayBlocks _tempArrayBlock = new PSTRepairArrayBlocks();
                PSTRepairOtherBlocks _tempOtherBlocks = new PSTRepairOtherBlocks();

                long currOffSet = _arrayBlock.arrayItems[i];
                // Lookups use an even key: an odd offset such as 0x1235 becomes 0x1234.
                if (currOffSet % 2 != 0)
                    currOffSet -= 1;

                // if array
                if (_pstObj.PstArrayBlocks.TryGetValue(currOffSet, out _tempArrayBlock))
                {
                    // A nested array block is assembled recursively first, then decrypted with its
                    // own offset before being appended.
                    byte[] tempArray = ReadArrayData(_pstObj, _tempArrayBlock);
                    tempArray = PSTRepairCompressedPST.ReturnUnEncryptedArray(tempArray, currOffSet);

                    System.Buffer.BlockCopy(tempArray, 0, currArray, step, tempArray.Length);
                    step += tempArray.Length;

                    continue;
                }
                // if other block
                else if (_pstObj.PstOtherBlocks.TryGetValue(currOffSet, out _tempOtherBlocks))
                {
                    byte[] tempArray = new byte[_tempOtherBlocks.dataSize];
                    // A plain block is read from the shared reader at startOffset, dataSize bytes
                    // long.
                    PSTRepairReader.Reader.Read(ref tempArray,
                                                _tempOtherBlocks.startOffset, _tempOtherBlocks.dataSize);
                    tempArray = PSTRepairCompressedPST.ReturnUnEncryptedArray(tempArray, currOffSet);

                    System.Buffer.BlockCopy(tempArray, 0, currArray, step, tempArray.Length);
                    step += tempArray.Length;
                }
            }

            return currArray;
        }


        /// <summary>
        /// To read the array data
        /// </summary>
        /// <param name="arrayReader">Pass the array data</param>
        /// <param name="pstObj">Pass the pst object</param>
        /// <returns>Returns the array data in byte format</returns>
        public byte[] ReadArrayData(PSTRepairArrayManipulation arrayReader, PSTRepairReader pstObj)
        {
            // The heap path runs first. It returns a non-empty list only for a level-2 header;
            // otherwise the flat path below re-reads the header.
            byte[] mainBuffer = null;
            List<long> otherBlocksOffSetValues = null;
            if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
            {
                otherBlocksOffSetValues = Read32BitHeap(arrayReader, pstObj);
            }
            else if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
            {
                otherBlocksOffSetValues = Read64BitHeap(arrayReader, pstObj);
            }

            if (otherBlocksOffSetValues != null)
            {
                if (otherBlocksOffSetValues.Count > 0)
                {
                    int step = 0;
                    for (int i = 0; i < otherBlocksOffSetValues.Count; i++)
                    {
                        // Each offset is fetched whole through GetPSTData and appended.
                        byte[] tempBuffer = pstObj.GetPSTData(otherBlocksOffSetValues[i]);

                        if (mainBuffer == null)
                        {
                            mainBuffer = tempBuffer;
                        }
                        else
                        {
                            // The buffer grows by each new block. For example, blocks of 100 and
                            // 50 bytes give a 150-byte buffer, with the second block copied at
                            // step 100.
                            System.Array.Resize(ref mainBuffer,
                                                tempBuffer.Length + mainBuffer.Length);
                            tempBuffer.CopyTo(mainBuffer, step);
                        }

                        step += tempBuffer.Length;
                    }

                    return mainBuffer;
                }
            }

            // Relies on the heap reader having reset Position to 0, so this reads the same 8-byte
            // header.
            var arrayHeader = new PSTRepairArrayStructure(arrayReader.ReadBytes(8));
            mainBuffer = new byte[arrayHeader.totalSize];
            int currStep = 0;
            try
            {
                if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                {
                    var value = new byte[4];

                    for (int i = 0; i < arrayHeader.arrayEntries; i++)
                    {
                        value = arrayReader.ReadBytes(value.Length);
                        int currOffSet = BitConverter.ToInt32(value, 0);

                        var tempOtherBlocks = new PSTRepairOtherBlocks();

                        // if odd
                        if (currOffSet % 2 != 0)
                            currOffSet--;

                        // Offsets that are not in PstOtherBlocks are skipped without moving
                        // currStep.
                        if (!pstObj.PstOtherBlocks.TryGetValue(currOffSet, out tempOtherBlocks))
                            continue;

                        var tempReadArray = new byte[tempOtherBlocks.dataSize];

                        // read the block data
                        if (PSTRepairReader.Reader.readType == OSTRepairWizard.PSTRepairReadTypes.FileRead)
                        {
                            PSTRepairReader.Reader.Position = tempOtherBlocks.startOffset;
                            tempReadArray = PSTRepairReader.Reader.ReadBytes(tempOtherBlocks.dataSize);
                        }
                        else if (PSTRepairReader.Reader.readType ==
                                 OSTRepairWizard.PSTRepairReadTypes.DiskRead)
                        {
                            PSTRepairReader.Reader.Read(ref tempReadArray,
                                                        tempOtherBlocks.startOffset, tempOtherBlocks.dataSize);
                        }

                        // increase the buffer size if needed
                        if (currStep + tempReadArray.Length > mainBuffer.Length)
                            System.Array.Resize(ref mainBuffer, currStep + tempReadArray.Length);

                        tempReadArray = PSTRepairCompressedPST.ReturnUnEncryptedArray(tempReadArray,
                                                                                      currOffSet);
                        tempReadArray.CopyTo(mainBuffer, currStep);

                        // Advances by the block's recorded dataSize rather than by the number of
                        // bytes actually read.
                        currStep += tempOtherBlocks.dataSize;
                    }
                }
                else if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    // Same loop as the 32-bit branch, with 8-byte offsets.
                    var value = new byte[8];

                    for (int i = 0; i < arrayHeader.arrayEntries; i++)
                    {
                        value = arrayReader.ReadBytes(value.Length);
                        long currOffSet = BitConverter.ToInt64(value, 0);

                        var tempOtherBlocks = new PSTRepairOtherBlocks();

                        // if odd
                        if (currOffSet % 2 != 0)
                            currOffSet--;

                        if (!pstObj.PstOtherBlocks.TryGetValue(currOffSet, out tempOtherBlocks))
                            continue;

                        var tempReadArray = new byte[tempOtherBlocks.dataSize];

                        // read the block data
                        if (PSTRepairReader.Reader.readType == PSTRepairReadTypes.FileRead)
                        {
                            PSTRepairReader.Reader.Position = tempOtherBlocks.startOffset;
                            tempReadArray = PSTRepairReader.Reader.ReadBytes(tempOtherBlocks.dataSize);
                        }
                        else if (PSTRepairReader.Reader.readType == PSTRepairReadTypes.DiskRead)
                        {
                            PSTRepairReader.Reader.Read(ref tempReadArray,
                                                        tempOtherBlocks.startOffset, tempOtherBlocks.dataSize);
                        }

                        // increase the buffer size if needed
                        if (currStep + tempReadArray.Length > mainBuffer.Length)
                            System.Array.Resize(ref mainBuffer, currStep + tempReadArray.Length);

                        tempReadArray = PSTRepairCompressedPST.ReturnUnEncryptedArray(tempReadArray,
                                                                                      currOffSet);
                        tempReadArray.CopyTo(mainBuffer, currStep);

                        currStep += tempOtherBlocks.dataSize;
                    }
                }
            }
            catch
            {
            }

            // If an exception occurs, the bytes assembled before it are returned and the remainder
            // is left as zeros.
            return mainBuffer;
        }


        /// <summary>
        /// To read the array data header
        /// </summary>
        /// <param name="array">Pass the array data</param>
        /// <returns>Returns the array structure</returns>
        public PSTRepairArrayStructure ReadArrayHeader(byte[] array)
        {
            return new PSTRepairArrayStructure(array);
        }


        /// <summary>
        /// To read the array offset item data
        /// </summary>
        /// <param name="reader">Pass the reader</param>
        /// <param name="offset">Pass the offset</param>
        /// <param name="size">Pass the size</param>
        public byte[] ReadOffsetItemData(ref PSTRepairFileReader reader, long offset, long size)
        {
            // Seeks the shared reader, then reads size bytes; size is narrowed to int.
            reader.Position = offset;
            return reader.ReadBytes((int)size);
        }

        /// <summary>
        /// Marks that a heap reader found a level-2 header.
        /// </summary>
        private bool _hasMoreThanOneHeap = false;

        /// <summary>
        /// Offsets read by the array-structure methods, in the order they appear in the input.
        /// </summary>
        private List<long> offSetValues;
    }
}
