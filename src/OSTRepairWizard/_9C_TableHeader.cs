/*
 * Wraps a single 32-bit index reference, which is zero by default.
 */
namespace OSTRepairWizard
{
    public struct _9C_TableHeader
    {
        public int _B5_tableHeaderIndexReference;              
    }
}
