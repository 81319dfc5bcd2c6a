/*
 * Describes one block as an offset, a size and an encryption byte, parsed from a 13-byte record.
 * It is written back either as a 21-byte keyed record or as delimited text.
 */
using System;
using System.Linq;
using System.Text;
using OSTRepairWizard;

namespace OSTRepairWizard
{
    public struct PSTRepairTableBlocks
    {
        public long startOffset;
        public int dataSize;
        public PSTRepairEncryptionType encType;
        public PSTRepairTableBlocks(byte[] data)
        {
            startOffset = BitConverter.ToInt64(data, 0);
dataSize = BitConverter.ToInt32(data, 8);
encType = (PSTRepairEncryptionType)data[12];
        }
        /// <summary>
        /// Output layout is key at bytes 0–7, offset 8–15, size 16–19 and encryption 20. The
        /// constructor reads the offset from byte 0, so this output cannot be passed straight back
        /// into it.
        /// </summary>
        public byte[] ConvertToByteArray(long key)
        {
            byte[] array = new byte[21];
        Array.Copy(BitConverter.GetBytes(key), 0, array, 0, 8);
        Array.Copy(BitConverter.GetBytes(startOffset), 0, array, 8, 8);
        Array.Copy(BitConverter.GetBytes(dataSize), 0, array, 16, 4);
        array[20] = (byte)encType;
        return array;
            }
        /// <summary>
        /// Key 7, offset 4096, size 512 and Simple give "7", del, "4096", del, "512", del, "0".
        /// </summary>
        public string ConvertToString(long key)
        {
            int num = (int)encType;
            object[] array = new object[7];
        array[0] = key;
        array[1] = Constants.del;
        array[2] = startOffset;
        array[3] = Constants.del;
        array[4] = dataSize;
        array[5] = Constants.del;
        array[6] = num;
        return string.Concat(array);
        }
    }
}
