/*
 * Holds one item as an identifier, a data-type code and a 32-bit value, plus raw bytes and an
 * external flag.
 */
namespace OSTRepairWizard
{
    public struct _BC_LeafTableEntries
    {
        public int itemIdentifier;
        public int itemDataType;
        public int itemEntryValue;
        public byte[] tableData;
        public bool externalFlag;
    }
}
