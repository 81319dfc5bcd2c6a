/*
 * Parses an 8-byte table header: four single-byte fields, then a 32-bit reference read from bytes
 * 4–7 in machine byte order.
 */
using System;
using OSTRepairWizard;

namespace OSTRepairWizard
{
    public struct _B5_TableHeader
    {
        public byte tableHeaderType;
        public byte tableEntryIdentifierSize;
        public byte tableEntryValueSize;
        public byte tabelEntriesLevel;
        public int tableEntriesReference;
public _B5_TableHeader(byte[] array)
{
    tableHeaderType = array[0];
    tableEntryIdentifierSize = array[1];
    tableEntryValueSize = array[2];
    tabelEntriesLevel = array[3];
    tableEntriesReference = BitConverter.ToInt32(array, 4);
}
    }

}
