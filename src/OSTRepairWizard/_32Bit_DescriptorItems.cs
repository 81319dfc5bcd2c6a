/*
 * Decodes two record layouts from raw byte arrays into int fields, using BitConverter at fixed
 * offsets. The local item ignores the first four bytes and reads offsets 4 and 8. The other item
 * reads four integers from offsets 0, 4, 8 and 12.
 */
using System;

namespace OSTRepairWizard
{
    public struct _32Bit_LocalDescriptorItem
    {
        public int offsetItemIdentifier;

        public int subItemIdentifier;

        /// <summary>
        /// The array needs at least 12 bytes, or BitConverter throws.
        /// </summary>
        public _32Bit_LocalDescriptorItem(byte[] array)
        {
            offsetItemIdentifier = BitConverter.ToInt32(array, 4);
            subItemIdentifier = BitConverter.ToInt32(array, 8);
        }
    }
    public struct _32Bit_DescriptorItem
    {
        public int identifier;

        public int offsetItemIdentifier;

        public int localDescriptorsOffsetIndex;

        public int parentIndexIdentifier;

        /// <summary>
        /// The array needs at least 16 bytes, since the last field starts at offset 12.
        /// </summary>
        public _32Bit_DescriptorItem(byte[] array)
        {
            identifier = BitConverter.ToInt32(array, 0);
            offsetItemIdentifier = BitConverter.ToInt32(array, 4);
            localDescriptorsOffsetIndex = BitConverter.ToInt32(array, 8);
            parentIndexIdentifier = BitConverter.ToInt32(array, 12);
        }
    }

}
