/*
 * Holds two 32-bit fields, the same shape as _ACB5_TableHeaderEntry1 but a separate type.
 */
namespace OSTRepairWizard
{
    public struct _AC_BranchTableEntries
    {
        public int firstValueTableEntryArray;
        public int valueRefTableEntryArray;        
    }
}
