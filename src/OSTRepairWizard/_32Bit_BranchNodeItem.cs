using System;

namespace OSTRepairWizard
{
    public struct _32Bit_BranchNodeItem
    {   // Branch Node (intermediate node) item structure
        public Int32 indexIdentifier;
        public Int32 backPointer;
        public Int32 fileOffset; // pointer to a data block or lower B-node

        /// <summary>
        /// Reads three 32-bit values at offsets 0, 4 and 8 in machine byte order, so the array
        /// needs at least 12 bytes, or BitConverter throws.
        /// </summary>
        public _32Bit_BranchNodeItem(byte[] array)
        {
            this.indexIdentifier = BitConverter.ToInt32(array, 0);
            this.backPointer = BitConverter.ToInt32(array, 4);
            this.fileOffset = BitConverter.ToInt32(array, 8);
        }
    }
}
