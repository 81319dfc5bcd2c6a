/*
 * Describes one entry by two type codes, a values-array offset and number, and a 32-bit descriptor
 * identifier.
 */
namespace OSTRepairWizard
{
    public struct _AC_EntryDefinition
    {
        public short itemEntryValueType;
        public short itemEntryType;
        public short valuesArrayEntryOffset;
        public short valuesArrayEntryNumber;
        private short reserved;
        public int descriptorIdentifier;
    }
}
