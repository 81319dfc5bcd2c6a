namespace OSTRepairWizard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Reads the properties of one message from its BC table (emailStruct.bcTableItems) and, for
    /// attachments, from the local descriptor set chosen for the message. Every public getter
    /// catches all exceptions and returns null, zero or an empty string, so a damaged item yields
    /// missing fields rather than a failed export.
    /// </summary>
    public class PSTRepairEmailItemsReader
    {
        /// <summary>
        /// Decalre the email structure
        /// </summary>
        public PSTRepairEmailStructure emailStruct;
        /// <summary>
        /// Declare the email message items
        /// </summary>
        public PSTRepairMessageItems msgObj;

        /// <summary>
        /// Property identifiers looked up as keys in the BC table.
        /// </summary>
        private int EmailSenderName = 0xc1a;

        private int EmailSenderEmail = 0x65;

        private int EmailRecipientAddress = 0x76;

        private int EmailTo = 0xe04;

        private int EmailSubject = 0x37;

        /// <summary>
        /// Constructor takes two parameters and initilizes the respective members
        /// </summary>
        /// <param name="msgObj">an object of the message items for pst repair</param>
        /// <param name="emailStruct">an object of the pst repair email structure</param>
        public PSTRepairEmailItemsReader(ref PSTRepairMessageItems msgObj, PSTRepairEmailStructure emailStruct)
        {
            //take two parameters the first one is the message object the second 
            //one is an email structure.
            this.emailStruct = emailStruct;
            // The message items object is stored as a reference; its PstObj supplies the local
            // descriptors, table blocks and raw data that every lookup below reads.
            this.msgObj = msgObj;
        }

        /// <summary>
        /// Returns null when the property is missing, when the BC table is null, or when decoding
        /// fails, since GetEmailItemString swallows its own exceptions.
        /// </summary>
        public string GetSenderEmailAddress
        {
            //create a getter for retrieving the sender email
            // address
            get
            {
                try
                {
                    //return the sender email by invoking the method of getting the 
                    //email item string

                    return GetEmailItemString(0xc1f);
                }
                catch
                {
                    return null;
                }

            }
        }

        public string GetSenderEmailType
        {
            //create a getter for the sender email type
            get
            {
                try
                {
                    //return the sender email type
                    return GetEmailItemString(0xc1e);
                }
                catch
                {
                    return null;
                }

            }
        }

        public string GetSenderName
        {
            //create a getter for the sender name
            get
            {
                try
                {
                    //return the sender name of the email
                    return GetEmailItemString(EmailSenderName);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts how many of the given keys are present in one local descriptor set;
        /// SetEmailLocalDescriptorItems uses the count to pick the set that best matches the
        /// message. A null set counts as zero, and duplicate keys in the list are each counted.
        /// </summary>
        private int GetLocalDesCount(SortedDictionary<long, _64Bit_LocalDescriptorItem> localDescItems,
                                     List<int> bcTableItemsKeys)
        {
            //retrieve the count of the local descriptor item count
            int localCount = 0;
            //check wether the local desc items is null
            //if not initialize the count for loop
            if (localDescItems != null)
            {
                for (int i = 0; i < bcTableItemsKeys.Count; i++)
                {
                    //check whether the local desc items container the key value
                    //if it is true then increament the local count by 1 
                    if (localDescItems.ContainsKey(bcTableItemsKeys[i]))
                    {
                        localCount++;
                    }
                }
                //return the local count
                return localCount;
            }
            else
            {
                //if the local desc items is empty then return the initial value(0)
                //for local count
                return localCount;
            }
        }
        /// <summary>
        /// Same count for 32-bit sets, but unlike the 64-bit overload there is no null check, so a
        /// null set throws and the caller's catch ends the whole search.
        /// </summary>
        private int GetLocalDesCount(SortedDictionary<int, _32Bit_LocalDescriptorItem> localDescItems,
            List<int> bcTableItemsKeys)
        {
            //retrieve the count of the local descriptor item count
            int localCount = 0;
            for (int i = 0; i < bcTableItemsKeys.Count; i++)
            {
                //check whether the local desc items container the key value
                //if it is true then increament the local count by 1 
                if (localDescItems.ContainsKey(bcTableItemsKeys[i]))
                {
                    localCount++;
                }
            }
            //return the local count
            return localCount;

        }

        /// <summary>
        /// This method is for retrieving  the attachments from mail
        /// </summary>
        /// <returns>It returns an email attachments</returns>
        public List<PSTRepairEmailAttachments> GetAttachments()
        {
            // Returns an empty list when no 0x671 descriptor or no local descriptor set is found,
            // and null only when an exception escapes.
            try
            {
                //get the local desc value by invoking the method
                //of email structure
                GetLocalDescriptor(this.emailStruct.localDescIdentifier);
                //if the local desc is null then invoke the method 
                //of setting email local desctriptor item
                if (this.emailStruct.localDescriptors == null)
                {
                    // Falls back to a heuristic search when the message's own descriptor
                    // identifier is not in the file's descriptor map, which can happen in a
                    // damaged file.
                    SetEmailLocalDescriptorItems();
                }

                //declare and initilize the list of email attachemnts
                List<PSTRepairEmailAttachments> emailAttachments = new List<PSTRepairEmailAttachments>();
                //initilize the 7c table indentifier value
                int _7cTableIdentifier = 0x671;
                //check the pst type
                if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    //check whether the local desc is null or not
                    //by invoking the small block derived from local desc
                    //item
                    if (this.emailStruct.localDescriptors != null)
                    {
                        _64Bit_LocalDescriptorItem lDescItem = new _64Bit_LocalDescriptorItem();

                        PSTRepairTableBlocks pstTableBlock = new PSTRepairTableBlocks();

                        // Descriptor 0x671 holds the 7C table that lists the attachments; without
                        // it there is nothing to enumerate and the empty list is returned.
                        if (this.emailStruct.localDescriptors.pstLocalDescObj._64_LocalDescriptors.TryGetValue(_7cTableIdentifier, out lDescItem))
                        {
                            _64Bit_OffsetItem offsetItem = new _64Bit_OffsetItem();
                            // If the block is not found, offsetItem stays at its defaults and the
                            // 7C reader is given a zero offset and size.
                            if (msgObj.PstObj.PstTableBlocks.TryGetValue(lDescItem.offsetItemIdentifier, out pstTableBlock))
                            {
                                offsetItem.dataOffset = pstTableBlock.startOffset;
                                offsetItem.identifier = lDescItem.offsetItemIdentifier;
                                // The block size is cast to short, so a data size above 32767
                                // wraps to a negative value.
                                offsetItem.size = (short)pstTableBlock.dataSize;
                            }
                            //create an object of 7c item list class and invoke the
                            //method of retrieving the data from 7c tables
                            PSTRepairAllTablesItemsList _7CItemsList = new PSTRepairAllTablesItemsList(ref msgObj.PstObj,
                                offsetItem);
                            SortedDictionary<int, SortedDictionary<int, _7C_EntryDefinition>> _7cItemsList = _7CItemsList.Get_7C_ItemsList();
                            // Indexes the sorted dictionary by j, so the row keys must run
                            // 0..Count-1; a gap throws KeyNotFoundException and the catch returns
                            // null for every attachment.
                            for (int j = 0; j < _7cItemsList.Count; j++)
                            {
                                // Each row is a column map; column 0x67f2 carries the attachment's
                                // subnode identifier.
                                SortedDictionary<int, _7C_EntryDefinition> listEntryValues = _7cItemsList[j];
                                _7C_EntryDefinition entryValue = new _7C_EntryDefinition();
                                //check whether the list of entry values constains the key value
                                if (listEntryValues.TryGetValue(0x67f2, out entryValue))
                                {
                                    //entry value is stored by extrenal page
                                    if (entryValue.externalFlag)
                                    {
                                        //retrieve the identifier from the entry 
                                        //values table data.
                                        int identifier = BitConverter.ToInt32(entryValue.tableData,
                                            0);

                                        // Only externally stored 0x67f2 values are followed;
                                        // inline rows are skipped and add no attachment.
                                        _64Bit_LocalDescriptorItem lDescItem1 = new _64Bit_LocalDescriptorItem();

                                        PSTRepairTableBlocks pstTableBlock1 = new PSTRepairTableBlocks();
                                        //check whether small block contains the key valu
                                        if (this.emailStruct.localDescriptors.pstLocalDescObj._64_LocalDescriptors.TryGetValue(identifier,
                                            out lDescItem1))
                                        {
                                            _64Bit_OffsetItem offsetItem1 = new _64Bit_OffsetItem();
                                            if (msgObj.PstObj.PstTableBlocks.TryGetValue(lDescItem1.offsetItemIdentifier, out pstTableBlock1))
                                            {
                                                offsetItem1.dataOffset = pstTableBlock1.startOffset;
                                                offsetItem1.identifier = lDescItem1.offsetItemIdentifier;
                                                offsetItem1.size = (short)pstTableBlock1.dataSize;
                                                //create an object of the pst repair all tables items list
                                                //this class constains 4 methods for retrieving 7c,bc,16,
                                                //and 96 datas.
                                                PSTRepairAllTablesItemsList _7CItemsList1 = new PSTRepairAllTablesItemsList(ref msgObj.PstObj, offsetItem1);
                                                //add the lists of email atachments to list which is in the methods
                                                //return type so get the attachments from the bc items list by invoking
                                                //the method of the all tables items list
                                                emailAttachments.Add(new PSTRepairEmailAttachments(this, _7CItemsList1.Get_BC_ItemsList()) { localDescIdentifier = lDescItem1.subItemIdentifier });

                                            }
                                        }

                                    }

                                }

                            }
                            //retun the email attachemnts
                            return emailAttachments;
                        }
                    }
                }
                else
                {
                    //if it ansi then
                    if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                    {

                        //check whether the local desc is null or not 
                        if (this.emailStruct.localDescriptors != null)
                        {
                            //small block contains the value derived from local desc items
                            _32Bit_LocalDescriptorItem lDescItem = new _32Bit_LocalDescriptorItem();
                            PSTRepairTableBlocks pstTableBlock = new PSTRepairTableBlocks();
                            // 32-bit branch; it mirrors the 64-bit one, except that block
                            // identifiers are rounded down to even.
                            if (this.emailStruct.localDescriptors.pstLocalDescObj._32_LocalDescriptors.TryGetValue(_7cTableIdentifier, out lDescItem))
                            {
                                //32 bit offset item stores as struct and this 32 bit offset item is
                                //used as parameter for constructor of 7c table list
                                _32Bit_OffsetItem offsetItem = new _32Bit_OffsetItem();
                                //if the offset item identifier is odd then decrement it
                                if (lDescItem.offsetItemIdentifier % 2 != 0)
                                {
                                    // Clears the low bit before the block lookup, e.g. 0x2B
                                    // becomes 0x2A, because PstTableBlocks is keyed by the even
                                    // identifier.
                                    lDescItem.offsetItemIdentifier = lDescItem.offsetItemIdentifier - 1;
                                }

                                if (msgObj.PstObj.PstTableBlocks.TryGetValue(lDescItem.offsetItemIdentifier, out pstTableBlock))
                                {
                                    offsetItem.dataOffset = (int)pstTableBlock.startOffset;
                                    offsetItem.identifier = lDescItem.offsetItemIdentifier;
                                    offsetItem.size = (short)pstTableBlock.dataSize;
                                }

                                SortedDictionary<int, SortedDictionary<int, _7C_EntryDefinition>> _7cItemsList = new PSTRepairAllTablesItemsList(msgObj.PstObj,
                                    offsetItem).Get_7C_ItemsList();

                                // As in the 64-bit branch, rows must be keyed 0..Count-1 or the
                                // catch returns null.
                                for (int j = 0; j < _7cItemsList.Count; j++)
                                {
                                    SortedDictionary<int, _7C_EntryDefinition> listEntryValues = _7cItemsList[j];
                                    _7C_EntryDefinition entryValue = new
                                        _7C_EntryDefinition();
                                    if (listEntryValues.TryGetValue(0x67f2, out entryValue))
                                    {
                                        //entry value is stored by extrenal page
                                        if (entryValue.externalFlag)
                                        {
                                            //retrieve the identifier from the entry 
                                            //values table data.
                                            //declare the local variable and retrieve the idenfier by the table
                                            //data 
                                            int identifier = BitConverter.ToInt32(entryValue.tableData,
                                                0);

                                            _32Bit_LocalDescriptorItem lDescItem1 = new _32Bit_LocalDescriptorItem();
                                            //check whether the local desc container the identifier
                                            if (this.emailStruct.localDescriptors.pstLocalDescObj._32_LocalDescriptors.TryGetValue(identifier,
                                                out lDescItem1))
                                            {
                                                //check whether the offset item identifier is odd
                                                if (lDescItem1.offsetItemIdentifier % 2 != 0)
                                                {
                                                    //decerement the offsetitem identifier
                                                    lDescItem1.offsetItemIdentifier = lDescItem1.offsetItemIdentifier - 1;
                                                }
                                                //declare offset item of 32 bit offset item structure and retrieve value
                                                //from reader class for reading 32 bit values from table block
                                                _32Bit_OffsetItem offsetItem1 = msgObj.PstObj.Get32BitOffsetItem(lDescItem1.offsetItemIdentifier);
                                                // A zero identifier means Get32BitOffsetItem found
                                                // no block, so that row is skipped rather than read
                                                // from offset zero.
                                                if (offsetItem1.identifier > 0)
                                                {
                                                    //create an object of the pst repair all tables items list
                                                    //this class constains 4 methods for retrieving 7c,bc,16,
                                                    //and 96 datas.
                                                    PSTRepairAllTablesItemsList _7CItemsList1 = new PSTRepairAllTablesItemsList(msgObj.PstObj,
                                                        offsetItem1);
                                                    //add the lists of email atachments to list which is in the methods
                                                    //return type so get the attachments from the bc items list by invoking
                                                    //the method of the all tables items list
                                                    emailAttachments.Add(new PSTRepairEmailAttachments(this, _7CItemsList1.Get_BC_ItemsList()) { localDescIdentifier = lDescItem1.subItemIdentifier });
                                                }
                                            }
                                        }
                                    }
                                }

                                //return the email attachemnts
                                return emailAttachments;
                            }
                        }

                    }

                }

                //return the email attachemnts
                return emailAttachments;
            }
            catch
            {
                // Callers must handle null here as well as an empty list.
                return null;
            }
        }

        /// <summary>
        /// This method is for retrieving the BCC  from email 
        /// </summary>
        /// <returns>It returns a string</returns>
        public string GetBCC()
        {
            try
            {
                return GetEmailItemString(0xe02);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// This method is for retrieving the CC from email 
        /// </summary>
        /// <returns>It returns a string</returns>
        public string GetCC()
        {
            try
            {
                return GetEmailItemString(0xe03);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when the property is missing or cannot be decoded.
        /// </summary>
        private string GetEmailItemDateTimeValue(int identifier)
        {
            try
            {
                //check whether the bc table items is null or not
                if (emailStruct.bcTableItems != null)
                {
                    // Both the ContainsKey and the repeated null check are redundant next to
                    // TryGetValue; only the TryGetValue result matters.
                    if (emailStruct.bcTableItems.ContainsKey(identifier))
                    {
                        _BC_LeafTableEntries tempTableEntry = default(_BC_LeafTableEntries);
                        //check whether the email struct items is null
                        if (emailStruct.bcTableItems != null)
                        {
                            //check whether the _bc leaf table entries container the key value
                            //by declaring the boolean value and try get value
                            if (emailStruct.bcTableItems.TryGetValue(identifier, out tempTableEntry))
                            {
                                //if the value is true then retrieve the value from the method 
                                //of get email item datetime value
                                return PSTRepairStaticPST.GetDateTimeValue(tempTableEntry.tableData);
                            }

                        }
                    }
                }


            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Reads a possibly large property. External values go through the local descriptor to a
        /// data block; LZFU-compressed data is decompressed. With write set, uncompressed bytes are
        /// decoded by their type and every character 532 is removed.
        /// </summary>
        private string GetEmailItemLongValue(int identifier, bool write)
        {
            try
            {
                _BC_LeafTableEntries tableItem = new _BC_LeafTableEntries();
                // No null check on bcTableItems here; a null table throws and null is returned.
                if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    //retreive the email item string by storing the _bc leaf table entries value
                    //in email struct boolean value and store the email message item into a table item
                    //by passing the out parameter whether the value is true or not	
                    if ((this.emailStruct.bcTableItems.TryGetValue(identifier, out tableItem)))
                    {
                        long dataIdentifier = 0;
                        //check whether the table item container the external flag or not
                        //if it has the flag 
                        if (tableItem.externalFlag == true)
                        {
                            //create an object fo the local desc item and store the identifier
                            //by passing the value to the method find local desc item
                            _64Bit_LocalDescriptorItem localDescItem = new _64Bit_LocalDescriptorItem();
                            // If no descriptor matches, dataIdentifier stays 0 and GetPSTData is
                            // asked for identifier 0.
                            if (FindLocalDescriptorItem(emailStruct.localDescIdentifier, tableItem.itemEntryValue, out localDescItem))
                            {
                                dataIdentifier = localDescItem.offsetItemIdentifier;
                            }
                            //get the email message item from the reader by get pst data method
                            byte[] tableData = msgObj.PstObj.GetPSTData(dataIdentifier);

                            //check whether the message item is lzfu or not
                            //by creating the object of array manipulation class
                            PSTRepairArrayManipulation compData = new PSTRepairArrayManipulation(tableData);
                            //check whether the compressed data is in LCFU
                            if (LZFUCompression.IsLZFU(compData))
                            {
                                //set the position to zero
                                compData.Position = 0;
                                //decode the data into text by passing the compressed data to the LCFU table
                                string text = LZFUCompression.DecodeLZFU(compData);
                                // Position is reset because IsLZFU reads the header and moves it
                                // forward.
                                return text;
                            }
                            else
                            {
                                //otherwise retrieve the value by invoking the method of get pst table item name
                                string text = PSTRepairTableItemName.GetTableItemName(tableData, tableItem.itemDataType);
                                return text;
                            }
                        }
                        else
                        {
                            //check whether the message item is lzfu or not
                            //by creating the object of array manipulation class
                            PSTRepairArrayManipulation compData = new PSTRepairArrayManipulation(tableItem.tableData);
                            //check whether the compressed data is in LCFU
                            if (LZFUCompression.IsLZFU(compData))
                            {

                                //create a object of the pst repair array  manipulation class
                                PSTRepairArrayManipulation array = new PSTRepairArrayManipulation(tableItem.tableData);


                                //decode the data into text by passing the compressed data to the LCFU table
                                string text = LZFUCompression.DecodeLZFU(array);
                                return text;
                            }
                            else if (write)
                            {
                                string text = PSTRepairTableItemName.GetTableItemName(tableItem.tableData, tableItem.itemDataType);
                                return text.Replace(Convert.ToChar(532).ToString(), "");
                            }
                            else if (tableItem.tableData != null)
                            {
                                //otherwise retrieve the value by invoking the method of get pst table item name
                                string text = PSTRepairTableItemName.GetTableItemName(tableItem.tableData, tableItem.itemDataType);
                                return text;
                            }
                        }
                    }
                    else
                    {
                        //retrieve the email item directly by the reader class by 
                        //making use if the method of get pst table item value	
                        if (tableItem.tableData != null)
                        {
                            string text = PSTRepairTableItemName.GetTableItemName(tableItem.tableData, tableItem.itemDataType);
                            return text;
                        }
                    }
                }
                else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                {
                    // In this branch external and inline values are treated alike: a descriptor
                    // lookup is always tried first, and the inline tableData is used only when
                    // GetPSTData returns null.
                    long dataIdentifier = 0;
                    //retreive the email item string by storing the _bc leaf table entries value
                    //in email struct boolean value and store the email message item into a table item
                    //by passing the out parameter whether the value is true or not				
                    if (this.emailStruct.bcTableItems.TryGetValue(identifier, out tableItem))
                    {
                        //create an object fo the local desc item and store the identifier
                        //by passing the value to the method find local desc item
                        _32Bit_LocalDescriptorItem localDescItem = new _32Bit_LocalDescriptorItem();
                        if (FindLocalDescriptorItem(emailStruct.localDescIdentifier, tableItem.itemEntryValue, out localDescItem))
                        {
                            dataIdentifier = localDescItem.offsetItemIdentifier;
                        }
                        //get the email message item from the reader by get pst data method
                        byte[] tableData = msgObj.PstObj.GetPSTData(dataIdentifier);

                        if (tableData != null)
                        {
                            //create a object of the pst repair array  manipulation class
                            PSTRepairArrayManipulation array = new PSTRepairArrayManipulation(tableData);
                            //check whether the compressed data is in LCFU
                            if (LZFUCompression.IsLZFU(array))
                            {
                                //set the position to zero
                                array.Position = 0;
                                //decode the data into text by passing the compressed data to the LCFU table
                                string text = LZFUCompression.DecodeLZFU(array);
                                return text;
                            }
                            else if (write)
                            {
                                string text = PSTRepairTableItemName.GetTableItemName(tableData, tableItem.itemDataType);
                                return text.Replace(Convert.ToChar(532).ToString(), "");
                            }
                            else
                            {
                                //otherwise retrieve the value by invoking the method of get pst table item name
                                string text = PSTRepairTableItemName.GetTableItemName(tableData, 0);
                                return text;
                            }
                        }

                        if (tableItem.tableData != null)
                        {
                            string text = PSTRepairTableItemName.GetTableItemName(tableItem.tableData, tableItem.itemDataType);
                            return text;
                        }
                    }
                    else
                    {
                        //retrieve the email item directly by the reader class by 
                        //making use if the method of get pst table item value	
                        if (tableItem.tableData != null)
                        {
                            string text = PSTRepairTableItemName.GetTableItemName(tableItem.tableData, tableItem.itemDataType);
                            return text;
                        }
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up a short property and decodes it by its item type. Returns null for a null
        /// table, a missing key or any decode error.
        /// </summary>
        private string GetEmailItemString(int identifier)
        {
            try
            {
                //check whether the bc table items is null or not
                if (this.emailStruct.bcTableItems != null)
                {
                    _BC_LeafTableEntries tableItem = new _BC_LeafTableEntries();
                    if (this.emailStruct.bcTableItems.TryGetValue(identifier, out tableItem))
                    {
                        return PSTRepairTableItemName.GetTableItemName(tableItem.tableData, tableItem.itemDataType);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// This method is for retrieving the email size
        /// </summary>
        /// <returns>It returns the size of the email</returns>
        public int GetEmailSize()
        {
            try
            {
                // The size is only returned when stored as a 32-bit integer (type 0x3); any other
                // type gives 0.
                return GetLongValueItem(0xe08);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// This method is for retrieving the subject  from email 
        /// </summary>
        /// <returns>It returns a string</returns>
        public string GetEmailSubject()
        {
            try
            {
                // A subject with a prefix such as "RE: " may start with 0x01 and the prefix's length.
                string subject = GetEmailItemString(EmailSubject);
                return subject != null && subject.Length >= 2 && subject[0] == '\u0001' ? subject.Substring(2) : subject;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This method is for retrieving the from email address 
        /// </summary>
        /// <returns>It returns an string</returns>
        public string GetFrom()
        {
            try
            {
                //declare and initilize the variables
                string senderName = GetEmailItemString(EmailSenderName);
                // Without an address the result is null even if a name exists; with one it is
                // "Name  <address>" with two spaces, and a null name gives "  <address>".
                string senderEmail = GetEmailItemString(EmailSenderEmail);
                string fromEmail = null;
                if (senderEmail != null)
                {
                    //add the sender's mail 
                    senderEmail = "<" + senderEmail + ">";
                    fromEmail = senderName + "  " + senderEmail;

                }
                //return the email
                return fromEmail;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// This method is for retrieving the HTML  body from email 
        /// </summary>
        /// <returns>It returns the HTML body string from email</returns>
        public string GetHTMLBody()
        {
            try
            {
                byte[] compData;
                // 4115 is 0x1013; the lookup throws on a null BC table and the catch returns null.
                int htmlBodyIdentifier = 4115;
                //declare the variable table item of the _bc_leaf table structure
                //as value equal to null
                _BC_LeafTableEntries tableItem = default(_BC_LeafTableEntries);
                //create a object of structure _bc_leaf table and with a try get value
                // method store the identifier value into table item object
                if ((emailStruct.bcTableItems.TryGetValue(htmlBodyIdentifier, out tableItem)) == false)
                {
                    return null;
                }
                else
                {
                    long dataIdentifier = 0;
                    //check whether the table item object is external or not
                    if (tableItem.externalFlag == false)
                    {
                        return PSTRepairTableItemName.GetTableItemName(tableItem.tableData, tableItem.itemDataType);
                    }
                    else
                    {
                        if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                        {

                            //otherwise check whether the pst is in unicode
                            //decalre the local desc item
                            _64Bit_LocalDescriptorItem localDescItem = new _64Bit_LocalDescriptorItem();
                            //by passing the item entry style find the local desc item and
                            //sotore the value into the identifier by using out parameter
                            if (FindLocalDescriptorItem(emailStruct.localDescIdentifier, tableItem.itemEntryValue, out localDescItem))
                            {
                                dataIdentifier = localDescItem.offsetItemIdentifier;
                            }
                            //get the compressed data from the reader by passing the value
                            //of data identifier
                            compData = msgObj.PstObj.GetPSTData(dataIdentifier);
                            //check whether the array manipulation lzfu stores the value
                            //or not for conituning the process 
                            if (LZFUCompression.IsLZFU(new PSTRepairArrayManipulation(compData)))
                            {
                                // The data is wrapped twice because IsLZFU moves the first
                                // reader's position; the second reader starts again at zero.
                                string text = LZFUCompression.DecodeLZFU(new PSTRepairArrayManipulation(compData));
                                return text;
                            }
                            else
                            {
                                //if the result is false then decode the compressed data in ansi format
                                string text = PSTRepairTableItemName.GetTableItemName(compData, tableItem.itemDataType);
                                return text;
                            }

                        }
                        //otherwise check whether the pst is in ansi
                        else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                        {
                            //decalre the local desc item
                            _32Bit_LocalDescriptorItem localDescItem = new _32Bit_LocalDescriptorItem();
                            // by passing the item entry style find the local desc item and
                            //sotore the value into the identifier by using out parameter
                            if (FindLocalDescriptorItem(emailStruct.localDescIdentifier, tableItem.itemEntryValue, out localDescItem))
                            {
                                dataIdentifier = localDescItem.offsetItemIdentifier;
                            }
                            //get the compressed data from the reader by passing the value
                            //of data identifier
                            compData = msgObj.PstObj.GetPSTData(dataIdentifier);
                            //check whether the array manipulation lzfu stores the value
                            //or not for conituning the process 
                            if (LZFUCompression.IsLZFU(new PSTRepairArrayManipulation(compData)))
                            {
                                string text = LZFUCompression.DecodeLZFU(new PSTRepairArrayManipulation(compData));
                                return text;
                            }
                            else
                            {
                                //if the result is false then decode the compressed data in ansi format
                                string text = PSTRepairTableItemName.GetTableItemName(compData, 0);
                                return text;
                            }
                        }

                    }

                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// This method is for retrieving the long value
        /// </summary>
        /// <returns>It returns the long value from the email item</returns>
        public int GetLongValueItem(int identifier)
        {
            try
            {
                //create a object of table item structure and set it to null
                _BC_LeafTableEntries tableItem = new _BC_LeafTableEntries();
                //check whether the email structure is null or not
                if (this.emailStruct.bcTableItems != null)
                {
                    //if so then assign the table items to the  try get value method of the
                    //email struct and store the value in table item obejct
                    if (this.emailStruct.bcTableItems.TryGetValue(identifier, out tableItem))
                    {
                        // Only type 0x3 (32-bit integer) entries return a value; all others return
                        // 0, which is the same as a missing property.
                        if (tableItem.itemDataType == 0x3)
                        {
                            return tableItem.itemEntryValue;
                        }
                    }

                }
            }
            catch
            {

            }
            return 0;

        }

        /// <summary>
        /// This method is for retrieving the RTF body from email l
        /// </summary>
        /// <returns>It returns the RTF body string from email</returns>
        public string GetRTFBody()
        {
            try
            {
                // 4105 is 0x1009, read without the write path so the decoder handles it by
                // type.
                return GetEmailItemLongValue(4105, false);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This method is for retrieving the sent time from email 
        /// </summary>
        /// <returns>It returns the sent time from the email</returns>
        public string GetSentTime()
        {
            try
            {
                return GetEmailItemDateTimeValue(0xe06);
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// This method is for retrieving the text body  from email 
        /// </summary>
        /// <returns>It returns the text body string from email</returns>
        public string GetTextBody()
        {
            try
            {
                // 4096 is 0x1000. The write path decodes uncompressed text by its type before
                // the marker strip.
                int textBodyIdentifier = 4096;
                string formattedString = GetEmailItemLongValue(textBodyIdentifier, true);
                return TrimNullValues(formattedString);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This method is for retrieving the emailto list of email addresses
        /// </summary>
        /// <returns>It returns a string containg the email addresses</returns>
        public string GetTo()
        {
            try
            {
                //declare and initilize variables to the values of the recepient
                string recepientName = GetEmailItemString(EmailTo);
                // EmailRecipientAddress (0x76) gives the recipient address. When it is
                // missing, only the name is returned and there are no angle brackets.
                string recepientAddress = GetEmailItemString(EmailRecipientAddress);
                string toEmail = null;
                if (recepientAddress != null)
                {
                    recepientAddress = "<" + recepientAddress + ">";
                    toEmail = recepientName + "  " + recepientAddress;
                }
                else
                {
                    toEmail = recepientName;
                }

                return toEmail;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The objects built in both branches are discarded: TryGetValue overwrites the out
        /// variable, so the type checks have no effect on the result. If the identifier is absent,
        /// emailStruct.localDescriptors is left unchanged.
        /// </summary>
        private void GetLocalDescriptor(Int64 identifier)
        {
            PSTRepairLocalDescriptors localDescItems;
            //check wether the pst type is  unicode format
            if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
            {
                //create an object of the pst repair local descriptor items
                localDescItems = new PSTRepairLocalDescriptors(PSTRepairType.SixtyFour);
            }
            //check wether the pst is in ansi type
            else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
            {
                //create an object of the pst repair local descriptors items
                localDescItems = new PSTRepairLocalDescriptors(PSTRepairType.ThirtyTwo);
            }

            //check whether the pst local desc items contains the key of the
            //identifier value
            if (msgObj.PstObj.pstLocalDescriptors.TryGetValue(identifier, out localDescItems))
            {
                //if the result is true then store the local desc items
                //in the local descriptor variable
                emailStruct.localDescriptors = new PSTRepairLocalDescriptorsReader();
                emailStruct.localDescriptors.pstLocalDescObj = localDescItems;

            }

        }

        /// <summary>
        /// Picks, from every local descriptor set in the file, the one holding the most of this
        /// message's externally stored identifiers. Ties keep the earlier set, and a set with zero
        /// matches is never chosen, so localDescriptors can stay null.
        /// </summary>
        public void SetEmailLocalDescriptorItems()
        {
            //check whether the list is empty or not
            try
            {

                //check whether the pst source is unicode or not
                if (emailStruct.bcTableItems != null)
                {
                    if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                    {
                        _BC_LeafTableEntries tableEntry = default(_BC_LeafTableEntries);
                        //converting the bc items into list
                        List<int> bcTableItemsKeys = new List<int>(emailStruct.bcTableItems.Keys);

                        //declare an object for storing the local desc items
                        List<int> localDescItems = new List<int>();
                        //convert the items into the list structure
                        for (int i = 0; i < bcTableItemsKeys.Count; i++)
                        {
                            //check whether the key value directs to the item entry style
                            //or not that is external or not
                            if (emailStruct.bcTableItems.TryGetValue(bcTableItemsKeys[i], out tableEntry))
                            {
                                if (tableEntry.externalFlag)
                                {
                                    localDescItems.Add(tableEntry.itemEntryValue);
                                }
                            }
                        }
                        //converting the lcoal descriptors into the key list
                        List<long> localDescKeys = new List<long>(msgObj.PstObj.pstLocalDescriptors.Keys);

                        //initalize the number of counts as zero
                        int previousLocalDescCount = 0;

                        for (int i = 0; i < localDescKeys.Count; i++)
                        {
                            //creating an object of pst repair local descriptor items
                            PSTRepairLocalDescriptors _64LocalDescItems = new PSTRepairLocalDescriptors(PSTRepairType.SixtyFour);

                            if (msgObj.PstObj.pstLocalDescriptors.TryGetValue(localDescKeys[i], out _64LocalDescItems))
                            {
                                int currentLocalDescCount = GetLocalDesCount(_64LocalDescItems._64_LocalDescriptors,
                                    localDescItems);
                                // Strictly greater, so on a tie the first set in key order wins.
                                if (currentLocalDescCount > previousLocalDescCount)
                                {
                                    emailStruct.localDescriptors = new PSTRepairLocalDescriptorsReader();
                                    emailStruct.localDescriptors.pstLocalDescObj = _64LocalDescItems;

                                    //assign current count value to the previous count value
                                    previousLocalDescCount = currentLocalDescCount;
                                }
                            }
                        }
                    }

                    else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                    {
                        _BC_LeafTableEntries tableEntry = default(_BC_LeafTableEntries);
                        //converting the bc items into list
                        List<int> bcTableItemsKeys = new List<int>(emailStruct.bcTableItems.Keys);

                        //declare an object for storing the local desc items
                        List<int> localDescItems = new List<int>();
                        //convert the items into the list structure
                        for (int i = 0; i < bcTableItemsKeys.Count; i++)
                        {
                            //check whether the key value directs to the item entry style
                            //or not that is external or not
                            if (emailStruct.bcTableItems.TryGetValue(bcTableItemsKeys[i], out tableEntry))
                            {
                                if (tableEntry.externalFlag)
                                {
                                    localDescItems.Add(tableEntry.itemEntryValue);
                                }
                            }
                        }
                        //converting the lcoal descriptors into the key list
                        List<long> localDescKeys = new List<long>(msgObj.PstObj.pstLocalDescriptors.Keys);

                        //initalize the number of counts as zero
                        int previousLocalDescCount = 0;

                        for (int i = 0; i < localDescKeys.Count; i++)
                        {
                            //creating an object of pst repair local descriptor items
                            PSTRepairLocalDescriptors _32LocalDescItems = new PSTRepairLocalDescriptors(PSTRepairType.ThirtyTwo);
                            //check whether the local descriptor items container the key in the 
                            //container or not
                            if (msgObj.PstObj.pstLocalDescriptors.TryGetValue(localDescKeys[i], out _32LocalDescItems))
                            {
                                //otherwise retrieve the count of local desc items and search
                                //for the local desc with greater  counts  
                                int currentLocalDescCount = GetLocalDesCount(_32LocalDescItems._32_LocalDescriptors,
                                    localDescItems);

                                //assign the current count value to previous count
                                //and store the local desc items into the email struct
                                if (currentLocalDescCount > previousLocalDescCount)
                                {
                                    emailStruct.localDescriptors = new PSTRepairLocalDescriptorsReader();
                                    emailStruct.localDescriptors.pstLocalDescObj = _32LocalDescItems;

                                    //assign current count value to the previous count value
                                    previousLocalDescCount = currentLocalDescCount;
                                }
                            }
                        }


                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Finds a value's subnode in the given local descriptor set (the message's or an
        /// attachment's own); when that set is unknown, in every set of the file.
        /// </summary>
        internal bool FindLocalDescriptorItem(long localDescIdentifier, int index, out _64Bit_LocalDescriptorItem localDescItem)
        {
            PSTRepairLocalDescriptors own;
            if (msgObj.PstObj.pstLocalDescriptors.TryGetValue(localDescIdentifier, out own) && own._64_LocalDescriptors != null)
                return own._64_LocalDescriptors.TryGetValue(index, out localDescItem);
            return msgObj.PstObj.FindLocalDescriptorItem(index, out localDescItem);
        }

        internal bool FindLocalDescriptorItem(long localDescIdentifier, int index, out _32Bit_LocalDescriptorItem localDescItem)
        {
            PSTRepairLocalDescriptors own;
            if (msgObj.PstObj.pstLocalDescriptors.TryGetValue(localDescIdentifier, out own) && own._32_LocalDescriptors != null)
                return own._32_LocalDescriptors.TryGetValue(index, out localDescItem);
            return msgObj.PstObj.FindLocalDescriptorItem(index, out localDescItem);
        }

        /// <summary>
        /// Removes the literal four-character marker "\~@#" (backslash included) from decoded text;
        /// a null input is returned as null.
        /// </summary>
        private string TrimNullValues(string str)
        {
            //check whether the string is null
            //replace the string
            if (str != null)
            {
                str = str.Replace("\\~@#", "");
            }
            //return the result
            return str;
        }
    }
}
