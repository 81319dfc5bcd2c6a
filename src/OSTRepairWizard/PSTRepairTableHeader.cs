/*
 * Parses a table header from a byte array: a 16-bit size at offset 0, two type bytes at 2–3, and a
 * 32-bit reference at 4.
 */
using System;


namespace OSTRepairWizard
{
    public struct PSTRepairTableHeader
    {
        public Int16 tableSize;
        public byte[] tableType;
        public Int32 tableValueReference;

        public PSTRepairTableHeader(byte[] array)
        {
            this.tableSize = BitConverter.ToInt16(array, 0);
            this.tableType = new byte[] { array[2], array[3] };
            this.tableValueReference = BitConverter.ToInt32(array, 4);
        }
    }
}
