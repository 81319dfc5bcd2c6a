using System;

namespace OSTRepairWizard
{
    public struct _32Bit_LocalDescriptors_Header
    {
        public byte signature;
        public byte nodeLevel;
        public short itemsAmount;

        /// <summary>
        /// The array needs at least 4 bytes, or this throws.
        /// </summary>
        public _32Bit_LocalDescriptors_Header(byte[] array)
        {
            this.signature = array[0];
            this.nodeLevel = array[1];
            this.itemsAmount = BitConverter.ToInt16(array, 2);
        }
    }
}
