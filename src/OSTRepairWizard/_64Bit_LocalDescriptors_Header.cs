namespace OSTRepairWizard
{
    using System;

    /// <summary>
    /// This structure is  for storing 64 bit local descriptor header
    /// </summary>
    public struct _64Bit_LocalDescriptors_Header
    {
        public Byte signature;
        public Byte nodeLevel;
        /// <summary>
        /// Bytes 0, 1 and 2-3 of the header; the 4-byte reserved field is not read from the array
        /// and is set to 0.
        /// </summary>
        public Int16 itemsAmount;
        int _64bitLocalDescriptor_Reserved;
        //<summary>
        //Create a construtor and refer the 64bit local desc items into the binary format
        //and  by passing the zero the array  reads only first 4 bytes of the 64 bit local desc
        //items contains the signature and node level and items anount.
        //</summary>
        public _64Bit_LocalDescriptors_Header(byte[] array)
        {
            //assign the first value of byte array to signature
            signature = array[0];
            //assign the value of the next index[1] to the node level
            nodeLevel = array[1];
            //convert the values from index 2 of the byte array
            //since items amount occupies 2 bytes
            itemsAmount = BitConverter.ToInt16(array, 2);
            //initilize local desc value to zero
            _64bitLocalDescriptor_Reserved = 0;
        }
    }

    /// <summary>
    /// This structure is for storing the 64 bit items 
    /// These are the index nodes the pst is designed via b tree structure.
    /// </summary>
    public struct _64Bit_IndexNode
    {
        /// <summary>
        /// A 512-byte B-tree page: 488 bytes of entries, then counts, level, 4 reserved bytes and a
        /// 2-byte type indicator at 496-497. The array must hold at least 498 bytes even when flag
        /// is false, because the counts are always read.
        /// </summary>
        public Byte[] nodeItemsData;
        public Byte numberOfItems;
        public Byte maximumItems;
        public Byte itemSize;
        public Byte nodeLevel;
        public Byte[] typeIndicator;
        //<summary>
        //Create a construtor and refer the 64bit local desc items into the binary format
        //ntoe item data is an 488 bytes array to store the 488 bytes of 64 bit local desc items
        //the nodeItemsData stored in to byte arrays so it is easy to store the values to the 
        //byte level
        //</summary>
        public _64Bit_IndexNode(byte[] array, Boolean flag)
        {
            //initilize the node items data to the byte array to store the 64 bit items
            nodeItemsData = new byte[488];
            //intilize the byte array for type indicator to link underneath of the 
            //pst source file
            //initilizing the values by storing the 2 byte type indicator into the next 2 indexes 
            //value of the byte array
            typeIndicator = new Byte[2];
            //declare the local variable and initialize to zero
            int n = 0;
            //check whetherthe boolean value is true or not
            //copy the 64 bit local desc items to local des item node items data by specifying
            //specific start and length bytes
            if (flag == true)
            {
                // With flag false, nodeItemsData and typeIndicator stay zero-filled while the
                // count fields are still read.
                Buffer.BlockCopy(array, n, nodeItemsData, 0,
                    nodeItemsData.Length);

            }
            //storing the index values to their respective  items in local desc items
            //like numbers of items maxmum items ,item size, node level
            //here 488 bytes  are 512 bytes - 24 bytes ; 24 bytes where  retrieved 
            //from the pst source file
            n += 488;

            // Offsets 488 to 491 hold the item count, maximum items, item size and level.
            numberOfItems = (Byte)array[n++];
            maximumItems = (Byte)array[n++];
            itemSize = (Byte)array[n++];
            nodeLevel = (Byte)array[n++];
            //since 4 bytes have reserved values so increment the array by the numbers
            //of bytes 
            n += 4;
            //copy the type indicator for the 64 bit local desc items
            if (flag == true)
            {
                Buffer.BlockCopy(array, n, typeIndicator, 0,
                    typeIndicator.Length);

            }


        }


    }
}
