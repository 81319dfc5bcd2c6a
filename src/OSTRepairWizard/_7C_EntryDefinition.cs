/*
 * Describes one entry by type codes, a values-array offset, size and number, plus raw bytes and an
 * external flag.
 */
namespace OSTRepairWizard
{    
    public struct _7C_EntryDefinition
    {
        public short itemEntryValueType;
        public short itemEntryType;
        public short valuesArrayEntryOffset;
        public byte valuesArrayEntrySize;
        public byte valuesArrayEntryNumber;
        /// <summary>
        /// Copying the struct copies only this array reference, so copies share one byte array; it
        /// is null by default.
        /// </summary>
        public byte[] tableData;
        public bool externalFlag;
    }

}
