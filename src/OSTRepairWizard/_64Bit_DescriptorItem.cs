using System;
using System.Linq;

namespace OSTRepairWizard
{
    // 32 byte Data Structure from 64-bit PST file type
    public struct _64Bit_DescriptorItem
    {
        public int identifier;
        public long offsetItemIdentifier;
        public long localDescriptorsOffsetIndex;
        public int parentIndexIdentifier; // zero - No recursive descriptors(as if no parent). 32-bit Parent Identifier

        /// <summary>
        /// The array needs at least 28 bytes or BitConverter throws. Fields are read at offsets 0,
        /// 8, 16 and 24, and bytes 4 to 7 are never read.
        /// </summary>
        public _64Bit_DescriptorItem(byte[] array)
        {
            // Construct object from a byte Array
            identifier = BitConverter.ToInt32(array, 0);
            offsetItemIdentifier = BitConverter.ToInt64(array, 8);
            localDescriptorsOffsetIndex = BitConverter.ToInt64(array, 16);

            // As 100% recursive local descriptor id not found, made it 32-bit value
            parentIndexIdentifier = BitConverter.ToInt32(array, 24);
        }
    }
}
