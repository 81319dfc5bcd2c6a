using System;
using System.Collections.Generic;

namespace OSTRepairWizard
{
    /// <summary>
    /// Parses one local descriptor block and registers the result in the reader's shared
    /// pstLocalDescriptors map, keyed by the item identifier it was read for.
    /// </summary>
    public class PSTRepairLocalDescriptorsReader
    {
        public PSTRepairLocalDescriptors pstLocalDescObj;
        public long offsetItemIdentifier;
        /// <summary>
        /// Cleared by findRedundancy when an entry was merged into an already registered descriptor
        /// set, so the new set is then not registered a second time.
        /// </summary>
        bool check = true;

        public PSTRepairLocalDescriptorsReader()
        {

        }

        public PSTRepairLocalDescriptorsReader(PSTRepairReader pstObj, byte[] array, long offsetItemIdentifier)
        {
            // Any parse failure on a damaged block is swallowed, leaving pstLocalDescObj possibly
            // partly filled and not registered.
            try
            {
                this.offsetItemIdentifier = offsetItemIdentifier;

                // PstType is static, so every reader in the process follows the type of the file
                // read last.
                if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                {
                    pstLocalDescObj = new PSTRepairLocalDescriptors(PSTRepairType.ThirtyTwo);
                    Read32BitItemsData(pstObj, array);

                    if (check)
                    {
                        // A duplicate identifier keeps the first registered set; the new one is
                        // dropped, not merged.
                        if (!pstObj.pstLocalDescriptors.ContainsKey(offsetItemIdentifier))
                        {
                            pstObj.pstLocalDescriptors.Add(offsetItemIdentifier, pstLocalDescObj);
                        }
                    }
                }
                else if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    pstLocalDescObj = new PSTRepairLocalDescriptors(PSTRepairType.SixtyFour);
                    Read64BitItemsData(pstObj, array);

                    if (check)
                    {
                        if (!pstObj.pstLocalDescriptors.ContainsKey(offsetItemIdentifier))
                        {
                            pstObj.pstLocalDescriptors.Add(offsetItemIdentifier, pstLocalDescObj);
                        }
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Looks for an already registered set under the same identifier that holds an entry whose
        /// subItemIdentifier equals that identifier, and adds the new entry there instead. Returns
        /// true only when the entry was added there.
        /// </summary>
        bool findRedundancy(PSTRepairReader pstObj, long offsetItemIdentifier, _32Bit_LocalDescriptorItem _32item, int key)
        {
            bool returnStatus;

            // Keys are copied to a list so the dictionary can be changed while looping without
            // invalidating enumeration.
            var keyList = new List<long>(pstObj.pstLocalDescriptors.Keys);

            for (var i = 0; i < keyList.Count; i++)
            {
                if (offsetItemIdentifier == keyList[i])
                {
                    var tmpPstLocalDescriptors = new PSTRepairLocalDescriptors(PSTRepairReader.PstType);

                    if (pstObj.pstLocalDescriptors.TryGetValue(keyList[i], out tmpPstLocalDescriptors))
                    {
                        var descriptorKeys = new List<int>(tmpPstLocalDescriptors._32_LocalDescriptors.Keys);

                        for (int j = 0; j < descriptorKeys.Count; j++)
                        {
                            _32Bit_LocalDescriptorItem item = new _32Bit_LocalDescriptorItem();

                            if (tmpPstLocalDescriptors._32_LocalDescriptors.TryGetValue(descriptorKeys[j], out item))
                            {
                                if (item.subItemIdentifier == offsetItemIdentifier)
                                {
                                    // An existing key is left untouched; the loop keeps searching
                                    // and may return false, so the caller then adds the entry to
                                    // its own new set.
                                    if (!tmpPstLocalDescriptors._32_LocalDescriptors.ContainsKey(key))
                                    {
                                        tmpPstLocalDescriptors._32_LocalDescriptors.Add(key, _32item);
                                        // Once set, this stays false for the rest of this reader,
                                        // so one merged entry stops registration of the whole new
                                        // set.
                                        check = false;

                                        returnStatus = true;
                                        return returnStatus;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            returnStatus = false;

            return returnStatus;
        }

        /// <summary>
        /// Same as the 32-bit overload, but works on the 64-bit descriptor map.
        /// </summary>
        bool findRedundancy(PSTRepairReader pstObj, long offsetItemIdentifier, _64Bit_LocalDescriptorItem _64item, int key)
        {
            bool returnStatus;

            var keyList = new List<long>(pstObj.pstLocalDescriptors.Keys);

            for (var i = 0; i < keyList.Count; i++)
            {
                if (offsetItemIdentifier == keyList[i])
                {
                    var tmpPstLocalDescriptors = new PSTRepairLocalDescriptors(PSTRepairReader.PstType);

                    if (pstObj.pstLocalDescriptors.TryGetValue(keyList[i], out tmpPstLocalDescriptors))
                    {
                        // The 64-bit map is read here with long keys, while the key passed in and
                        // added is an int.
                        var descriptorKeys = new List<long>(tmpPstLocalDescriptors._64_LocalDescriptors.Keys);

                        for (int j = 0; j < descriptorKeys.Count; j++)
                        {
                            _64Bit_LocalDescriptorItem item = new _64Bit_LocalDescriptorItem();

                            if (tmpPstLocalDescriptors._64_LocalDescriptors.TryGetValue(descriptorKeys[j], out item))
                            {
                                if (item.subItemIdentifier == offsetItemIdentifier)
                                {
                                    if (!tmpPstLocalDescriptors._64_LocalDescriptors.ContainsKey(key))
                                    {
                                        tmpPstLocalDescriptors._64_LocalDescriptors.Add(key, _64item);
                                        check = false;

                                        returnStatus = true;
                                        return returnStatus;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            returnStatus = false;

            return returnStatus;
        }
        /// <summary>
        /// Interpreting local descriptors data for 32-bit type PST/OST
        /// The local descriptor key consists of 32 bits of information that is interpreted like so:
        /// 28-bit index + 3-bit identifier + 1-bit "Type" identifier. 
        /// The second-generation ANSI PST file stores the Local Descriptors table (LTP) in a binary tree. 
        /// The leaf nodes point to the local descriptor, whereas the intermediate nodes (Nl=0x01) point to other Local Descriptors tables.
        /// http://www.fileformat.info/format/outlookpst/
        /// </summary>
        /// <param name="pstObj"></param>
        /// <param name="array"></param>
        void Read32BitItemsData(PSTRepairReader pstObj, byte[] array)
        {
            var locDescHeader = new _32Bit_LocalDescriptors_Header(array);

            // Only leaf nodes are read; branch nodes (level not 0) yield no entries.
            if (locDescHeader.nodeLevel == 0) //Check if node is leaf node
            {
                var item = new byte[12];

                for (int i = 0; i < locDescHeader.itemsAmount; i++)
                {
                    // Leaf entries are 12 bytes each after a 4-byte header: entry i starts at 4 +
                    // 12*i, so entry 2 starts at byte 28.
                    Buffer.BlockCopy(array, (i * 12) + 4, item, 0, 12);
                    var _32item = new _32Bit_LocalDescriptorItem(item);
                    // The first four bytes of the entry are its local descriptor key.
                    var key = (BitConverter.ToInt32(item, 0));

                    if (findRedundancy(pstObj, offsetItemIdentifier, _32item, key) == false)
                    {
                        // Add throws on a key already in this set, which the constructor's catch
                        // swallows and stops the rest of the block.
                        pstLocalDescObj._32_LocalDescriptors.Add(key, _32item);
                    }
                }
            }

        }
        /// <summary>
        /// Interpreting local descriptors data for 64-bit type OST
        /// The local descriptor key consists of 32 bits of information that is interpreted like so:
        /// 28-bit index + 3-bit identifier + 1-bit "Type" identifier. 
        /// The second-generation ANSI PST file stores the Local Descriptors table (LTP) in a binary tree. 
        /// The leaf nodes point to the local descriptor, whereas the intermediate nodes (Nl=0x01) point to other Local Descriptors tables.
        /// http://www.fileformat.info/format/outlookpst/
        /// </summary>
        /// <param name="pstObj"></param>
        /// <param name="array"></param>
        void Read64BitItemsData(PSTRepairReader pstObj, byte[] array)
        {
            var locDescHeader = new _64Bit_LocalDescriptors_Header(array);

            // Only leaf nodes are read; branch nodes yield no entries.
            if (locDescHeader.nodeLevel == 0)
            {
                var item = new byte[24];

                for (int i = 0; i < locDescHeader.itemsAmount; i++)
                {
                    // 64-bit leaf entries are 24 bytes after an 8-byte header: entry i starts at 8
                    // + 24*i, so entry 2 starts at byte 56.
                    Buffer.BlockCopy(array, (i * 24) + 8, item, 0, 24);
                    var _64item = new _64Bit_LocalDescriptorItem(item);
                    // Only the low four bytes of the 8-byte descriptor identifier form the key.
                    var key = (BitConverter.ToInt32(item, 0));

                    if (findRedundancy(pstObj, offsetItemIdentifier, _64item, key) == false)
                    {
                        pstLocalDescObj._64_LocalDescriptors.Add(key, _64item);
                    }
                }
            }

        }


    }

    public struct _64Bit_LocalDescriptor_BranchNode
    {
        public long descriptorIdentifier;
        public long subItemIdentifier;
        /// <summary>
        /// For Branch Nodes, both the Descriptor identifier and SIID will repeat, since a 64-bit descriptor identifier key can only be used once.
        /// </summary>
        /// <param name="array">byte array of the specific branch node</param>
        public _64Bit_LocalDescriptor_BranchNode(byte[] array)
        {
            // Two little-endian 8-byte fields: the descriptor identifier at 0 and the sub-item
            // identifier at 8; the array needs at least 16 bytes.
            descriptorIdentifier = BitConverter.ToInt64(array, 0);
            subItemIdentifier = BitConverter.ToInt64(array, 8);
        }
    }
}
