/*
 * Maps a packed 24-byte record onto three 64-bit integers, read from byte offsets 0, 8 and 16.
 */
using System;
using System.Runtime.InteropServices;

namespace OSTRepairWizard
{
    /*MSG_64 Structure*/
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct _64Bit_BranchNodeItem
    {
        public Int64 indexIdentifier, backPointer, fileOffset;
        /// <summary>
        /// The array must hold at least 24 bytes, or BitConverter throws when it reads the last
        /// field.
        /// </summary>
        public _64Bit_BranchNodeItem(byte[] array)
        {
            this.indexIdentifier = BitConverter.ToInt64(array, 0x00);
            this.backPointer = BitConverter.ToInt64(array, 0x08);
            this.fileOffset = BitConverter.ToInt64(array, 0x10);
        }
    }//End Structure
}//End Namespace
