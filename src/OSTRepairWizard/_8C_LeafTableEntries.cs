/*
 * Pairs a 64-bit identifier with a 32-bit descriptor identifier in one plain value struct.
 */
namespace OSTRepairWizard
{
    public struct _8C_LeafTableEntries
    {
        public long identfier;
        public int descriptorIdentifier;
    }
}
