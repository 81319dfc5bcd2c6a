/*
 * Indexes the blocks and descriptors recovered from a PST or OST file and reads item data back
 * from that index. The reader constructor scans the whole file in chunks and hands each 0x200-byte
 * block to a PSTRepairBlocksFinder that is given this object. The second constructor reuses the
 * collections of an earlier scan, works out the format width and encryption from them, and rewinds
 * the reader. Afterwards GetPSTData, the offset-item getters and the local descriptor lookups
 * answer queries from those dictionaries. The file reader, format type and encryption type are
 * static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using OSTRepairWizard.RawReader;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.ComponentModel;
using Aspose.Email;
using Aspose.Email.Mime;


namespace OSTRepairWizard
{
    public class PSTRepairReader
    {
        #region object part
        /// <summary>
        /// Static and shared by all instances, so constructing another reader replaces the file
        /// source for every existing one, and DisposePSTObject disposes it for all of them.
        /// </summary>
        public static PSTRepairFileReader Reader;
        /// <summary>
        /// Two levels of sorted keys; GetPSTType treats a non-empty map here as enough to choose
        /// the 64-bit format.
        /// </summary>
        public SortedDictionary<long, SortedDictionary<long, _64Bit_DescriptorItem>> _64Bit_DescriptorItems;
        public SortedDictionary<int, SortedDictionary<int, _32Bit_DescriptorItem>> _32Bit_DescriptorItems;
        public long LastOffsetFound;
        /// <summary>
        /// FindLocalDescriptorItem searches these entries in ascending key order and stops at the
        /// first match.
        /// </summary>
        public SortedDictionary<long, PSTRepairLocalDescriptors> pstLocalDescriptors;
        public SortedDictionary<long, PSTRepairArrayBlocks> PstArrayBlocks;
        /// <summary>
        /// SetEncryptionType votes over these blocks, and the offset-item getters search here
        /// before PstOtherBlocks.
        /// </summary>
        public SortedDictionary<long, PSTRepairTableBlocks> PstTableBlocks;
        /// <summary>
        /// GetPSTData looks here first and only falls back to PstArrayBlocks when the identifier is
        /// absent.
        /// </summary>
        public SortedDictionary<long, PSTRepairOtherBlocks> PstOtherBlocks;
        public SortedDictionary<int, SortedDictionary<int, _32Bit_DescriptorItem>> _32Bit_LostDescriptorItems;
        public SortedDictionary<long, SortedDictionary<long, _64Bit_DescriptorItem>> _64Bit_LostDescriptorItems;
        public PSTRepairCustomTreeNode PstTree = null;
        /// <summary>
        /// InitializeProperties and DisposePSTObject reset this to SixtyFour, and GetPSTType may
        /// change it.
        /// </summary>
        public static PSTRepairType PstType;
        /// <summary>
        /// Set only by SetEncryptionType, from a vote over the table blocks.
        /// </summary>
        public static PSTRepairEncryptionType PSTRepairEncryptionType;
        #endregion

        #region Constructors

        public PSTRepairReader()
        {
            //Constructor to initialize the properties.
            InitializeProperties();
        }

        /// <summary>
        /// Builds a reader over an already scanned result: the collections are taken by reference
        /// from pst, so changes made through either object are seen by both.
        /// </summary>
        public PSTRepairReader(PSTRepairFileReader reader, PSTRepairReader pst, PSTRepairOutlookFileTypes fileType)
        {
            _64Bit_DescriptorItems = pst._64Bit_DescriptorItems;
            _32Bit_DescriptorItems = pst._32Bit_DescriptorItems;
            pstLocalDescriptors = pst.pstLocalDescriptors;
            PstArrayBlocks = pst.PstArrayBlocks;
            PstTableBlocks = pst.PstTableBlocks;
            PstOtherBlocks = pst.PstOtherBlocks;
            _32Bit_LostDescriptorItems = pst._32Bit_LostDescriptorItems;
            _64Bit_LostDescriptorItems = pst._64Bit_LostDescriptorItems;
            PstTree = pst.PstTree;
            // SetEncryptionType reads this instance's PstTableBlocks, so the assignments above
            // must come first; when Constants.Storagefile is true, the static encryption type
            // keeps whatever an earlier call set.
            GetPSTType(pst);//Figure out which type of PST file it is
            if (Constants.Storagefile == false)
                SetEncryptionType();
            // Rewinding the shared static reader also moves the position seen by any other
            // instance.
            Reader = reader;
            Reader.Position = 0;//start reading it from the first position

        }

        /// <summary>
        /// Scans the file from the start into freshly created dictionaries; exceptions from
        /// rewinding or from the scan are caught, so the constructor returns with whatever the scan
        /// collected.
        /// </summary>
        public PSTRepairReader(PSTRepairFileReader reader)
        {
            InitializeProperties();//Initialize the SortedDictionary and other properties for the PST object

            Reader = reader;
            try
            {
                Reader.Position = 0;//set the reading position to 0 for the currently loaded file
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            try
            {
                StartPSTItemsSearch();//start the search by reading the file - function call
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        #endregion

        #region Dispose part

        /***
         * ClassName : PSTRepairReader
         * Function Name : DisposePSTObject
         * Description : Disposes the PST object values on repair of another file
         * **/
        public void DisposePSTObject()
        {
            // Only this instance's references are dropped; a reader built from this one through
            // the copying constructor still holds the same dictionaries.
            _64Bit_DescriptorItems = null;
            _32Bit_DescriptorItems = null;
            pstLocalDescriptors = null;
            PstArrayBlocks = null;
            PstTableBlocks = null;
            PstOtherBlocks = null;
            _32Bit_LostDescriptorItems = null;
            _64Bit_LostDescriptorItems = null;
            // Resets the shared static format to the same default that InitializeProperties uses,
            // before the static Reader used by every instance is disposed.
            PstType = PSTRepairType.SixtyFour;
            Reader.Dispose();
        }

        #endregion

        /***
         * ClassName : PSTRepairReader
         * Function Name : FindLocalDescriptorItem
         * Description : Find the local descriptor based on the index
         * **/
        public bool FindLocalDescriptorItem(int index, out _32Bit_LocalDescriptorItem localDescItem)
        {
            bool blexists = false;
            // The keys are copied so the loop can index them by position in ascending order.
            List<long> keys = new List<long>(pstLocalDescriptors.Keys);
            // An out parameter must be set on every path, including when pstLocalDescriptors is
            // empty and no lookup runs.
            localDescItem = new _32Bit_LocalDescriptorItem();

            // Each entry's 32-bit map is looked up directly by index and entries whose 32-bit map
            // is null are skipped; with no match the method returns false.
            for (int _subNode = 0; _subNode < keys.Count; _subNode++)
            {
                PSTRepairLocalDescriptors allocMap = new PSTRepairLocalDescriptors(PSTRepairType.ThirtyTwo);
                if (pstLocalDescriptors.TryGetValue(keys[_subNode], out allocMap))
                {
                    if (allocMap._32_LocalDescriptors != null)
                    {
                        for (int m = 0; m < allocMap._32_LocalDescriptors.Count; m++)
                        {
                            // On a miss TryGetValue overwrites localDescItem with the type's
                            // default, so callers must rely on the returned bool rather than the
                            // item.
                            if (allocMap._32_LocalDescriptors.TryGetValue(index, out localDescItem))
                            {
                                return true;
                            }
                        }


                    }
                }
            }
            return blexists;
        }

        /***
         * ClassName : PSTRepairReader
         * Function Name : FindLocalDescriptorItem
         * Description : Find the local descriptor based on the index
         * **/
        public bool FindLocalDescriptorItem(int index, out _64Bit_LocalDescriptorItem localDescItem)
        {
            // Same search as the 32-bit overload, but over each entry's _64_LocalDescriptors map.
            bool blexists = false;
            List<long> keys = new List<long>(pstLocalDescriptors.Keys);
            localDescItem = new _64Bit_LocalDescriptorItem();

            for (int _subNode = 0; _subNode < keys.Count; _subNode++)
            {
                PSTRepairLocalDescriptors allocMap = new PSTRepairLocalDescriptors(PSTRepairType.SixtyFour);
                if (pstLocalDescriptors.TryGetValue(keys[_subNode], out allocMap))
                {
                    if (allocMap._64_LocalDescriptors != null)
                    {
                        for (int m = 0; m < allocMap._64_LocalDescriptors.Count; m++)
                        {
                            if (allocMap._64_LocalDescriptors.TryGetValue(index, out localDescItem))
                            {
                                return true;
                            }
                        }


                    }
                }
            }
            return blexists;
        }

        /***
         * ClassName : PSTRepairReader
         * Function Name : Get32BitOffsetItem
         * Description : Find the offset item based on the index
         * **/
        public _32Bit_OffsetItem Get32BitOffsetItem(long offsetIndex)
        {
            // Returned unchanged, as a default item, when the index is in neither block map.
            _32Bit_OffsetItem offsetitem = new _32Bit_OffsetItem();
            PSTRepairTableBlocks offsItem = new PSTRepairTableBlocks();
            PSTRepairOtherBlocks otherItem = new PSTRepairOtherBlocks();
            // Table blocks take precedence over other blocks that have the same index.
            if (PstTableBlocks.TryGetValue(offsetIndex, out offsItem))
            {
                offsetitem.dataOffset = offsItem.startOffset;
                // The casts to int and short truncate in an unchecked context, so for example a
                // dataSize of 40000 becomes a size of -25536.
                offsetitem.identifier = (int)offsetIndex;
                offsetitem.size = (short)offsItem.dataSize;

            }
            else if (PstOtherBlocks.TryGetValue(offsetIndex, out otherItem))
            {
                offsetitem.dataOffset = otherItem.startOffset;
                offsetitem.identifier = (int)offsetIndex;
                offsetitem.size = (short)otherItem.dataSize;
            }
            return offsetitem;
        }

        /***
        * ClassName : PSTRepairReader
        * Function Name : Get64BitOffsetItem
        * Description : Find the offset item based on the index
        * **/
        public _64Bit_OffsetItem Get64BitOffsetItem(long offsetIndex)
        {
            _64Bit_OffsetItem offsetitem = new _64Bit_OffsetItem();
            PSTRepairTableBlocks offsItem = new PSTRepairTableBlocks();
            PSTRepairOtherBlocks otherItem = new PSTRepairOtherBlocks();
            // Same lookup order and narrowing casts as Get32BitOffsetItem; only the result type
            // differs.
            if (PstTableBlocks.TryGetValue(offsetIndex, out offsItem))
            {
                offsetitem.dataOffset = offsItem.startOffset;
                offsetitem.identifier = (int)offsetIndex;
                offsetitem.size = (short)offsItem.dataSize;

            }
            else if (PstOtherBlocks.TryGetValue(offsetIndex, out otherItem))
            {
                offsetitem.dataOffset = otherItem.startOffset;
                offsetitem.identifier = (int)offsetIndex;
                offsetitem.size = (short)otherItem.dataSize;
            }
            return offsetitem;
        }

        /***
         * ClassName : PSTRepairReader
         * Function Name : GetPSTData
         * Description : Find if the pst item is Array type or not.  Read data based on item. 
         * **/
        public byte[] GetPSTData(long identifier)
        {
            // Stays null when the identifier is in neither block map, or when the read type is
            // neither DiskRead nor FileRead.
            byte[] data = null;
            // The low bit is cleared before any lookup, so 0x25 and 0x24 read the same block.
            if (identifier % 2 != 0)
                identifier -= 1;

            // The DiskRead and FileRead branches run the same steps; the two PSTRepairArrayBlocks
            // values built first are replaced by TryGetValue.
            if (Reader.readType == PSTRepairReadTypes.DiskRead)
            {
                PSTRepairOtherBlocks rData = new PSTRepairOtherBlocks();
                PSTRepairArrayBlocks arrData = new PSTRepairArrayBlocks(true);
                if (PstOtherBlocks.TryGetValue(identifier, out rData))
                {
                    // Reads dataSize bytes from the shared Reader, starting at the block's
                    // recorded offset.
                    data = new byte[rData.dataSize];
                    Reader.Read(ref data, rData.startOffset, rData.dataSize);


                    // A raw block that is not array data is decoded by ReturnUnEncryptedArray
                    // using the even identifier; array data is instead parsed and assembled by
                    // PSTRepairArrayReader, which is given this reader.
                    if (!PSTRepairArrayReader.IsArrayData(data))
                    {
                        data = PSTRepairCompressedPST.ReturnUnEncryptedArray(data, identifier);
                    }
                    else
                    {
                        var arCreate = new PSTRepairArrayManipulation(data);
                        data = new PSTRepairArrayReader().ReadArrayData(arCreate, this);
                    }
                }
                else
                {
                    // An identifier known only as an array block is assembled from its
                    // PstArrayBlocks entry without reading a raw block first.
                    if (PstArrayBlocks.TryGetValue(identifier, out arrData))
                    {
                        data = new PSTRepairArrayReader().ReadArrayData(this, arrData);
                    }
                }

            }
            else if (Reader.readType == PSTRepairReadTypes.FileRead)
            {
                PSTRepairOtherBlocks rData = new PSTRepairOtherBlocks();
                PSTRepairArrayBlocks arrData = new PSTRepairArrayBlocks();
                if (PstOtherBlocks.TryGetValue(identifier, out rData))
                {
                    data = new byte[rData.dataSize];
                    Reader.Read(ref data, rData.startOffset, rData.dataSize);
                    if (!PSTRepairArrayReader.IsArrayData(data))
                    {
                        data = PSTRepairCompressedPST.ReturnUnEncryptedArray(data, identifier);
                    }
                    else
                    {
                        var arCreate = new PSTRepairArrayManipulation(data);
                        data = new PSTRepairArrayReader().ReadArrayData(arCreate, this);
                    }
                }
                else
                {
                    if (PstArrayBlocks.TryGetValue(identifier, out arrData))
                    {
                        data = new PSTRepairArrayReader().ReadArrayData(this, arrData);
                    }
                }
            }
            return data;
        }

        #region Initialization part
        /***
         * ClassName : PSTRepairReader
         * Function Name : InitializeProperties
         * Description : Initialize the PST object
         * **/
        private void InitializeProperties()
        {
            // Creates empty maps so that the scan and later lookups can fill and query them.
            _64Bit_DescriptorItems = new SortedDictionary<long, SortedDictionary<long, _64Bit_DescriptorItem>>();
            _32Bit_DescriptorItems = new SortedDictionary<int, SortedDictionary<int, _32Bit_DescriptorItem>>();

            pstLocalDescriptors = new SortedDictionary<long, PSTRepairLocalDescriptors>();
            PstArrayBlocks = new SortedDictionary<long, PSTRepairArrayBlocks>();
            PstTableBlocks = new SortedDictionary<long, PSTRepairTableBlocks>();
            PstOtherBlocks = new SortedDictionary<long, PSTRepairOtherBlocks>();
            _32Bit_LostDescriptorItems = new SortedDictionary<int, SortedDictionary<int, _32Bit_DescriptorItem>>();
            _64Bit_LostDescriptorItems = new SortedDictionary<long, SortedDictionary<long, _64Bit_DescriptorItem>>();

            // The static format starts as 64-bit before any detection runs.
            PstType = PSTRepairType.SixtyFour;
        }
        #endregion

        /***
         * ClassName : PSTRepairReader
         * Function Name : SetEncryptionType
         * Description : Set encryption type of the PST file
         * **/
        public void SetEncryptionType()
        {
            // Counts the encryption type of every table block; blocks of any other type add to no
            // count.
            List<long> keys = new List<long>(PstTableBlocks.Keys);
            int enctypesimple = 0;
            int enctypecompressed = 0;
            int enctypehighcompressed = 0;
            PSTRepairTableBlocks tbData = new PSTRepairTableBlocks();
            for (int i = 0; i < PstTableBlocks.Count; i++)
            {
                // The lookup always succeeds because the keys were copied from this same map just
                // before the loop.
                PstTableBlocks.TryGetValue(keys[i], out tbData);
                // For example 5 Simple, 3 Compressed and 3 HighlyCompressed give Simple, while 5,
                // 5 and 2 tie at the top and give None.
                if (tbData.encType == PSTRepairEncryptionType.Simple)
                {
                    enctypesimple++;
                }
                else if (tbData.encType == PSTRepairEncryptionType.Compressed)
                {
                    enctypecompressed++;
                }
                else if (tbData.encType == PSTRepairEncryptionType.HighlyCompressed)
                {
                    enctypehighcompressed++;
                }
            }
            // Majority vote across table blocks. A strict majority picks that type, and any tie
            // or an empty table maps to None.
            if (enctypesimple > enctypecompressed && enctypesimple > enctypehighcompressed)
                PSTRepairEncryptionType = PSTRepairEncryptionType.Simple;
            else if (enctypecompressed > enctypesimple && enctypecompressed > enctypehighcompressed)
                PSTRepairEncryptionType = PSTRepairEncryptionType.Compressed;
            else if (enctypehighcompressed > enctypesimple && enctypehighcompressed > enctypecompressed)
                PSTRepairEncryptionType = PSTRepairEncryptionType.HighlyCompressed;
            else
                PSTRepairEncryptionType = PSTRepairEncryptionType.None;
        }

        /***
        * ClassName : PSTRepairReader
        * Function Name : GetPSTType
        * Description : Figure out PST type based on the file descriptor node values
        * **/
        private bool GetPSTType(PSTRepairReader pst)
        {
            // A non-empty 64-bit descriptor map decides the format immediately, before the 32-bit
            // map is checked.
            if (pst._64Bit_DescriptorItems != null && pst._64Bit_DescriptorItems.Count > 0)
            {
                PstType = PSTRepairType.SixtyFour;
                return true;
            }
            else if (pst._32Bit_DescriptorItems != null && pst._32Bit_DescriptorItems.Count > 0)
            {
                // When 32-bit descriptors exist, only the first local descriptor entry by key is
                // inspected, and whichever of its maps is non-null decides the format.
                if (pst.pstLocalDescriptors != null)
                {
                    if (pst.pstLocalDescriptors.Count > 0)
                    {
                        PSTRepairLocalDescriptors loc = new PSTRepairLocalDescriptors(PstType);
                        List<long> keys = new List<long>(pst.pstLocalDescriptors.Keys);
                        pst.pstLocalDescriptors.TryGetValue(keys[0], out loc);
                        if (loc._32_LocalDescriptors != null)
                        {
                            PstType = PSTRepairType.ThirtyTwo;
                            return true;
                        }
                        else if (loc._64_LocalDescriptors != null)
                        {
                            PstType = PSTRepairType.SixtyFour;
                            return true;
                        }
                    }
                }
                // PstType is left unchanged here when there are no local descriptors or the first
                // entry has neither map; the constructor does not use the return value.
                return false;
            }
            else
            {
                // With neither descriptor map populated the format becomes 32-bit, so a scan that
                // found no descriptors ends as ThirtyTwo.
                PstType = PSTRepairType.ThirtyTwo;
                return true;
            }
        }

        #region Main Method part

        /***
         * ClassName : PSTRepairReader
         * Function Name : StartPSTItemsSearch
         * Description : Reading the PST file for searching the individual items from the file. On of the main function.
         * The file is read in chunks and every block of each chunk is handed to the blocks finder.
         * ***/
        public void StartPSTItemsSearch()
        {
            // Counts only full-size chunks; the final partial chunk is not added.
            PSTRepairBlocksFinder._fullBlockCount = 0;
            try
            {
                // The finder reads the static buffer fields set just below, so they must be
                // allocated before the first ReadPSTBlocks call.
                PSTRepairBlocksFinder _blockFinder = new PSTRepairBlocksFinder(this, PSTRepairReadTypes.FileRead);
                PSTRepairBlocksFinder._FullBlock = new byte[Constants.diskReadBlockSize];
                PSTRepairBlocksFinder.buffer = new byte[0x200];
                // rem is the file offset of the current 0x200-byte block and is passed to the
                // finder as that block's position; it advances by exactly 0x200 per block.
                long rem = 0;
                try
                {
                    while (Reader.Position < Reader.Length)
                    {
                        // Returns early when the stop flag is set, and the finally block still
                        // releases the buffers.
                        if (MainWindow.blStopButton)
                            return;
                        string valuestatus = Constants.CONS_SearchPSTStatus + Reader.Position + Constants.CONS_EmptySpace + Constants.CONS_SignOf + Constants.CONS_EmptySpace + Reader.Length + Constants.CONS_EmptySpace + Constants.CONS_DataSearchinFile;
                        MainWindow._MainWindowForm.DisplayStatus(valuestatus);

                        // The last chunk is sized to the remaining Length - rem bytes; for
                        // example, a file of two full chunks plus 0x300 bytes ends with a
                        // 0x300-byte read.
                        if ((rem + Constants.diskReadBlockSize) >= Reader.Length)
                        {
                            PSTRepairBlocksFinder._FullBlock = new byte[Reader.Length - rem];
                            Reader.Read(ref PSTRepairBlocksFinder._FullBlock, Reader.Position, (PSTRepairBlocksFinder._FullBlock.Length));
                            // Only whole 0x200-byte blocks are handed on, so a 0x300-byte tail
                            // yields one block and its last 0x100 bytes are not examined.
                            for (int i = 0; i + 0x200 <= PSTRepairBlocksFinder._FullBlock.Length; i += 0x200)
                            {
                                // Each block is copied into the shared 0x200-byte buffer, which
                                // ReadPSTBlocks reads together with the offset rem.
                                Buffer.BlockCopy(PSTRepairBlocksFinder._FullBlock, i, PSTRepairBlocksFinder.buffer, 0, 0x200);
                                _blockFinder.ReadPSTBlocks(rem);
                                rem = rem + 0x200;
                            }
                        }
                        else
                        {
                            Reader.Read(ref PSTRepairBlocksFinder._FullBlock, Reader.Position, PSTRepairBlocksFinder._FullBlock.Length);
                            // diskReadBlockSize has to be a multiple of 0x200 for every BlockCopy
                            // to stay inside the chunk.
                            for (int i = 0; i < Constants.diskReadBlockSize; i += 0x200)
                            {
                                Buffer.BlockCopy(PSTRepairBlocksFinder._FullBlock, i, PSTRepairBlocksFinder.buffer, 0, 0x200);
                                _blockFinder.ReadPSTBlocks(rem);
                                rem = rem + 0x200;
                            }
                            PSTRepairBlocksFinder._fullBlockCount++;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            finally
            {
                // Releases the static buffers after the scan, whether it finished, was stopped or
                // failed.
                PSTRepairBlocksFinder._FullBlock = null;
                PSTRepairBlocksFinder.buffer = null;

            }
        }


        #endregion
    }
}
