/*
 * Header record holding a type byte, a values-array entry size and references, an entry-definition
 * count and a table-array reference, with private reserved fields mixed in.
 */
namespace OSTRepairWizard
{
    public struct _AC_TableHeader
    {
        public byte tableHeaderType;
        public byte emptyValues;
        /// <summary>
        /// Private, so outside code can read and set only the public members; as a struct array
        /// field it is null by default.
        /// </summary>
        private byte[] reservedBytes;        
        public short valuesArrayEntrySize;
        public int tableHeaderIndexReference;
        public int valuesArrayEntryReference;
        private int reserved;     
        public short entryDefinitionsAmount;        
        public int tableArrayEntriesReference;
        private long reservedLong;
        private int reservedTail;        
    }
}
