/*
 * Holds a block's start offset and data size, parsed from at least 12 input bytes and written back
 * as a 20-byte record or a delimited string.
 */
using System;
using System.Text;

namespace OSTRepairWizard
{
    public struct PSTRepairOtherBlocks
    {
        /// <summary>
        /// Starting Offset
        /// </summary>
        public long startOffset;

        /// <summary>
        /// Size of the block data
        /// </summary>
        public int dataSize;

        public PSTRepairOtherBlocks(byte[] data)
        {
            startOffset = BitConverter.ToInt64(data, 0);
            dataSize = BitConverter.ToInt32(data, 8);
        }

        public byte[] ConvertToByteArray(long key)
        {
            // The layout is key at bytes 0-7, startOffset at 8-15 and dataSize at 16-19, so the
            // key comes before the two fields the constructor reads.
            byte[] returnByte = new byte[20];

            Array.Copy(BitConverter.GetBytes(key), 0, returnByte, 0, 8);
            Array.Copy(BitConverter.GetBytes(startOffset), 0, returnByte, 8, 8);
            Array.Copy(BitConverter.GetBytes(dataSize), 0, returnByte, 16, 4);

            return returnByte;
        }

        public string ConvertToString(long key)
        {
            // E.g. key 5, offset 4096 and size 512 give 5, del, 4096, del, 512 joined into one
            // string.
            object[] returnString = new object[] { key, Constants.del, startOffset, Constants.del, dataSize };
            return string.Concat(returnString);
        }

    }

}
