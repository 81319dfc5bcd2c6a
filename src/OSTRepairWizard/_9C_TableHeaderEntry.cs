/*
 * Pairs a GUID byte array, null by default, with a 32-bit descriptor identifier.
 */
namespace OSTRepairWizard
{
    public struct _9C_TableHeaderEntry
    {
        public byte[] GUID;
        public int descriptorIdentifier;
    }
}
