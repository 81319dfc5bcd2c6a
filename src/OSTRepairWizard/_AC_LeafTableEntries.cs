/*
 * Has the same fields as _ACB5_TableHeaderEntry2 under a separate type: a 32-bit first value and a
 * 16-bit number.
 */
namespace OSTRepairWizard
{
    public struct _AC_LeafTableEntries
    {
        public int firstValueTableEntryArray;        
        public short ValueArrayNumber;        
    }
}
