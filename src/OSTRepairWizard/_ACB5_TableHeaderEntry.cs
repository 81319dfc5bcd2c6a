/*
 * Two variants share a 32-bit first field; the first adds a 32-bit reference, and the second adds
 * a 16-bit value-array number.
 */
namespace OSTRepairWizard
{
    public struct _ACB5_TableHeaderEntry1
    {        
        public int firstValueTableEntryArray;
        public int valueRefTableEntryArray;          
    }

    public struct _ACB5_TableHeaderEntry2
    {        
        public int firstValueTableEntryArray;
        public short ValueArrayNumber;                
    }
}
