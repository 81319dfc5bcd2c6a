using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OSTRepairWizard
{
    /// <summary>
    /// Structure to read arrays
    /// </summary>
    public struct PSTRepairArrayStructure 
    {
        public byte signature;
        public byte level;
        public short arrayEntries;
        public int totalSize;

        /// <summary>
        /// Needs at least 8 bytes: signature, level, 16-bit entry count and 32-bit total size.
        /// </summary>
        public PSTRepairArrayStructure(byte[] array)
        {
            this.signature = array[0];
            this.level = array[1];
            this.arrayEntries = BitConverter.ToInt16(array, 2);
            this.totalSize = BitConverter.ToInt32(array, 4);
        }
    }

    /// <summary>
    /// This structure reads a block with offset items
    /// </summary>
    public struct _64Bit_OffsetItem
    {
        public long identifier;
        public long dataOffset;
        public short size;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="array">Accepts logn array with data</param>
        public _64Bit_OffsetItem(byte[] array)
        {
            // Needs at least 18 bytes: two 64-bit values and a 16-bit size.
            this.identifier = BitConverter.ToInt64(array, 0);
            this.dataOffset = BitConverter.ToInt64(array, 8);
            this.size = BitConverter.ToInt16(array, 16);
        }
    }

    /// <summary>
    /// This structure reads a block with offset items of the 32-bit layout
    /// </summary>
    public struct _32Bit_OffsetItem
    {
        public int identifier;
        public long dataOffset;
        public short size;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="array">Accepts long array with data</param>
        public _32Bit_OffsetItem(byte[] array)
        {
            // Needs at least 10 bytes: two 32-bit values and a 16-bit size.
            this.identifier = BitConverter.ToInt32(array, 0);
            this.dataOffset = BitConverter.ToInt32(array, 4);
            this.size = BitConverter.ToInt16(array, 8);
        }
    }

    public struct PSTRepairArrayBlocks
    {
        public List<long> arrayItems;
        public int arraySize;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="flag">Unused variable</param>
        public PSTRepairArrayBlocks(bool flag)
        {
            arrayItems = new List<long>();
            arraySize = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Data with int, size and list</param>
        /// <param name="count">Amouunt of items in byte array</param>
        public PSTRepairArrayBlocks(byte[] data, int count)
        {
            this.arrayItems = new List<long>();
            arraySize = BitConverter.ToInt32(data, 0);

            int index = 4;

            for (int i = 0; i < count; i++)
            {
                arrayItems.Add(BitConverter.ToInt64(data, index));
                index += 8;
            }
        }

        /// <summary>
        /// This function converts the block to a byte array
        /// </summary>
        /// <returns>Byte array of the block</returns>
        public byte[] ConvertToByteArray(long key)
        {
            // Layout is item count (4), key (8), size (4) and then 8 bytes per item; this is the
            // form StorageFile reads back as count, key, then size and items.
            byte[] array = new byte[16 + (arrayItems.Count * 8)];

            Array.Copy(BitConverter.GetBytes(arrayItems.Count), 0, array, 0, 4);
            Array.Copy(BitConverter.GetBytes(key), 0, array, 4, 8);
            Array.Copy(BitConverter.GetBytes(arraySize), 0, array, 12, 4);

            for (int i = 0; i < arrayItems.Count; i++)
            {
                Array.Copy(BitConverter.GetBytes(arrayItems[i]), 0, array, i * 8 + 16, 8);
            }

            return array;
        }

        /// <summary>
        /// This function converts a Long array to string format
        /// </summary>
        /// <returns></returns>
        public string ConvertToString(long key)
        {
            string arrString = key + Constants.del + arraySize;

            for (int i = 0; i < arrayItems.Count; i++)
            {
                arrString += Constants.del + arrayItems[i];
            }

            return arrString;
        }
    }

    public struct LZFUHeader
    {
        public int compressedSize;
        public int uncompressedSize;
        public string magic;
        public int crc32;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="arrayObj">A Byte Array Manipulation object</param>
        public LZFUHeader(PSTRepairArrayManipulation arrayObj)
        {
            // Under 16 bytes no header is read and all fields are left empty, so the reader
            // position does not move.
            if (arrayObj.array.Length < 16)
            {
                this.compressedSize = 0;
                this.uncompressedSize = 0;
                this.magic = null;
                this.crc32 = 0;

                return;
            }

            this.compressedSize = BitConverter.ToInt32(arrayObj.ReadBytes(4), 0);
            this.uncompressedSize = BitConverter.ToInt32(arrayObj.ReadBytes(4), 0);
            this.magic = Encoding.ASCII.GetString(arrayObj.ReadBytes(4));
            this.crc32 = BitConverter.ToInt32(arrayObj.ReadBytes(4), 0);
        }
    }
}
