/*
 * Declares the byte-backed enumerations and plain field structs that the repair code uses to label
 * formats, table kinds, encryption and item types, and to hold parsed header values. These structs
 * have no constructors or methods. Their public fields are set by other code, and their private
 * fields cannot be reached from outside the struct.
 */
using OSTRepairWizard;

namespace OSTRepairWizard
{
    #region Enumerations
     /// <summary>
     /// With byte-backed enums, default(PSTRepairType) is SixtyFour, the first member.
     /// </summary>
     public enum PSTRepairType : byte
    {
        SixtyFour,
        ThirtyTwo
    }
    /// <summary>
    /// Values run in declaration order, from _6C as 0 to none as 7.
    /// </summary>
    public enum PSTRepairTableType : byte
        {
            _6C,
        _7C,
        _8C,
        _9C,
        _A5,
        _AC,
        _BC,
        none
        }
    public enum PSTRepairReadTypes : byte { DiskRead, FileRead }
    public enum PSTRepairOutlookFileTypes : byte { PST }
    /// <summary>
    /// Member order fixes the values Simple 0, Compressed 1, HighlyCompressed 2 and None 3.
    /// PSTRepairTableBlocks casts a raw byte to this type, so the order must match the stored
    /// bytes. A byte above 3 yields an unnamed value.
    /// </summary>
    public enum PSTRepairEncryptionType : byte { Simple, Compressed, HighlyCompressed, None }
    /// <summary>
    /// Email is 0, the value that PSTRepairCustomListItem keeps for types it does not match.
    /// </summary>
    public enum PSTRepairItemType : byte { Email, Contact, Appointment, Task, Activity, None }
    #endregion

    #region Structures
   
    #region All Headers
    public struct _6C_TableHeader
    {
        public int tableHeaderIndexReference;
        public int ValuesArrayEntriesIndexReference;

    }

    public struct _6C_B5_TableHeaderEntry
    {
        /// <summary>
        /// This is an array reference, so a default struct holds null until it is assigned.
        /// </summary>
        public byte[] GUID;

        public short unknown;
    }

    public struct _32Bit_8585_IndexNode
    {
        public int nextNodeBackPointer;
        public int nextNodeOffset;
        byte[] array1;
        byte array1Value;
        byte array2Value;
        byte array3Value;
        byte array4Value;
        byte[] array2;
        short value1;
        public int backPointer;
        public int crc32;
    }
    public struct _32Bit_8686_IndexNode
    {
        byte[] array1;
        byte[] array2;
        short value2;
        public int backPointer;
        public int crc32;
    }
    public struct _64Bit_8686_IndexNode
    {
        byte[] array1;
        byte[] array2;
        short value2;
        public int crc32;
        public long backPointer;
    }
    public struct _32Bit_AllocationTables
    {
        int value1;
        public byte[] allocationTableData;
        public short typeIndicator;
        short value2;
        public int allocationTableOffset;
        public int crc32;
    }


    /// <summary>
    /// encryptionType is a raw byte here, not a PSTRepairEncryptionType. The misspelled field name
    /// senitinal is what other code refers to.
    /// </summary>
    public struct _32Bit_HeaderData
    {
        public int nextItemPointer;
        public int nextItemBackPointer;
        int value1;
        byte[] array1;
        int value2;
        public int totalFileSize;
        public int lastDataAllocationTableOffset;
        int value3;
        int value4;
        public int descriptorItemsBackPointer;
        public int descriptorItemsFileOffset;
        public int offsetItemsBackPointer;
        public int offsetItemsFileOffset;
        int value5;
        byte[] array2;
        byte[] array3;
        public byte senitinal;
        public byte encryptionType;
        short value6;
        byte[] array4;
    }
    /// <summary>
    /// Same layout role as the 32-bit header, with widened offsets and an extra
    /// indexNodeAllocationTable array.
    /// </summary>
    public struct _64Bit_HeaderData
    {
        public long nextItemPointer;
        public long nextBackItemPointer;
        int value1;
        byte[] array1;
        byte[] array2;
        public long totalFileSize;
        public long lastDataAllocationTableOffset;
        long value3;
        long value4;
        public long descriptorItemsBackPointer;
        public long descriptorItemsFileOffset;
        public long offsetItemsBackPointer;
        public long offsetItemsFileOffset;
        long value5;
        byte[] array3;
        public byte[] indexNodeAllocationTable;
        public byte senitinal;
        public byte encryptionType;
        short value6;
        long value7;
        public int crc32;
    }
    public struct _64Bit_AllocationTable
    {
        public byte[] allocationTableData;
        public short typeIndicator;
        public short emptyValues;
        public int crc32;
        public long allocationTableOffset;
    }
    #endregion
    #endregion
}
