/*
 * Plain value struct pairing a 64-bit size field with a 32-bit entry value.
 */
namespace OSTRepairWizard
{
    public struct _8C_TableHeader
    {
        public long tableEntryIdentifierSize;
        public int tableEntryValue;
    }
}
