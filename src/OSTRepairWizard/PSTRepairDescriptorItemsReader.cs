/*
 * Unpacks the fixed-size entries of a leaf index node into the reader's descriptor dictionaries,
 * grouped by parent identifier and sorted by identifier. Slots below the node's live count go to
 * the regular maps. Slots from the live count up to the node's capacity go to the lost maps, so
 * data left in unused slots is kept apart. Read32BitItems and Read64BitItems are the entry points.
 * The Add helpers keep the first item for each parent and identifier pair and ignore later
 * duplicates.
 */
using System;
using System.Collections.Generic;
using OSTRepairWizard;

namespace OSTRepairWizard
{
    public class PSTRepairDescriptorItemsReader
    {
        public PSTRepairDescriptorItemsReader()
        {
        }

        /// <summary>
        /// The first item for a parent creates that parent's inner map. Later items join it unless
        /// their identifier is already there. Items (parent 5, id 9), (5, 3), (5, 9) give {5: {3,
        /// 9}}, keeping the first id-9 item.
        /// </summary>
        private static void AddDescriptorItem32(ref PSTRepairReader pstObj, _32Bit_DescriptorItem item)
        {
            if (!pstObj._32Bit_DescriptorItems.ContainsKey(item.parentIndexIdentifier))
            {
                SortedDictionary<int, _32Bit_DescriptorItem> sortedDictionary = new SortedDictionary<int, _32Bit_DescriptorItem>();
                sortedDictionary.Add(item.identifier, item);
                SortedDictionary<int, _32Bit_DescriptorItem> value = sortedDictionary;
                pstObj._32Bit_DescriptorItems.Add(item.parentIndexIdentifier, value);
            }
            else
            {
                SortedDictionary<int, _32Bit_DescriptorItem> sortedDictionary2 = new SortedDictionary<int, _32Bit_DescriptorItem>();
                if (pstObj._32Bit_DescriptorItems.TryGetValue(item.parentIndexIdentifier, out sortedDictionary2))
                {
                    if (!sortedDictionary2.ContainsKey(item.identifier))
                    {
                        sortedDictionary2.Add(item.identifier, item);
                    }
                }
            }
        }

        /// <summary>
        /// Same rule for the lost map. Neither helper checks the other map, so one identifier can
        /// appear in both the regular and the lost maps.
        /// </summary>
        private static void AddLostDescriptorItem32(ref PSTRepairReader pstObj, _32Bit_DescriptorItem item)
        {
            if (!pstObj._32Bit_LostDescriptorItems.ContainsKey(item.parentIndexIdentifier))
            {
                SortedDictionary<int, _32Bit_DescriptorItem> sortedDictionary = new SortedDictionary<int, _32Bit_DescriptorItem>();
                sortedDictionary.Add(item.identifier, item);
                SortedDictionary<int, _32Bit_DescriptorItem> value = sortedDictionary;
                pstObj._32Bit_LostDescriptorItems.Add(item.parentIndexIdentifier, value);
            }
            else
            {
                SortedDictionary<int, _32Bit_DescriptorItem> sortedDictionary2 = new SortedDictionary<int, _32Bit_DescriptorItem>();
                if (pstObj._32Bit_LostDescriptorItems.TryGetValue(item.parentIndexIdentifier, out sortedDictionary2))
                {
                    if (!sortedDictionary2.ContainsKey(item.identifier))
                    {
                        sortedDictionary2.Add(item.identifier, item);
                    }
                }
            }
        }

        /// <summary>
        /// Both parent and identifier are cast to long to match the 64-bit maps' key type.
        /// </summary>
        private static void AddDescriptorItem64(ref PSTRepairReader pstObj, _64Bit_DescriptorItem item)
        {
            if (!pstObj._64Bit_DescriptorItems.ContainsKey((long)item.parentIndexIdentifier))
            {
                SortedDictionary<long, _64Bit_DescriptorItem> sortedDictionary = new SortedDictionary<long, _64Bit_DescriptorItem>();
                sortedDictionary.Add((long)item.identifier, item);
                SortedDictionary<long, _64Bit_DescriptorItem> value = sortedDictionary;
                pstObj._64Bit_DescriptorItems.Add((long)item.parentIndexIdentifier, value);
            }
            else
            {
                SortedDictionary<long, _64Bit_DescriptorItem> sortedDictionary2 = new SortedDictionary<long, _64Bit_DescriptorItem>();
                if (pstObj._64Bit_DescriptorItems.TryGetValue((long)item.parentIndexIdentifier, out sortedDictionary2))
                {
                    if (!sortedDictionary2.ContainsKey((long)item.identifier))
                    {
                        sortedDictionary2.Add((long)item.identifier, item);
                    }
                }
            }
        }

        /// <summary>
        /// Lost-slot counterpart of AddDescriptorItem64, with the same duplicate rule.
        /// </summary>
        private static void AddLostDescriptorItem64(ref PSTRepairReader pstObj, _64Bit_DescriptorItem item)
        {
            if (!pstObj._64Bit_LostDescriptorItems.ContainsKey((long)item.parentIndexIdentifier))
            {
                SortedDictionary<long, _64Bit_DescriptorItem> sortedDictionary = new SortedDictionary<long, _64Bit_DescriptorItem>();
                sortedDictionary.Add((long)item.identifier, item);
                SortedDictionary<long, _64Bit_DescriptorItem> value = sortedDictionary;
                pstObj._64Bit_LostDescriptorItems.Add((long)item.parentIndexIdentifier, value);
            }
            else
            {
                SortedDictionary<long, _64Bit_DescriptorItem> sortedDictionary2 = new SortedDictionary<long, _64Bit_DescriptorItem>();
                if (pstObj._64Bit_LostDescriptorItems.TryGetValue((long)item.parentIndexIdentifier, out sortedDictionary2))
                {
                    if (!sortedDictionary2.ContainsKey((long)item.identifier))
                    {
                        sortedDictionary2.Add((long)item.identifier, item);
                    }
                }
            }
        }

        /// <summary>
        /// Only leaf nodes, level 0 with 16-byte entries, are parsed; any other node adds nothing.
        /// The loop walks every slot up to maximumItems. With a capacity of 20 and 15 live items,
        /// slots 0 to 14 go to the regular map and 15 to 19 to the lost map.
        /// </summary>
        private static void ReadDescriptorItems32(ref PSTRepairReader pstObj, _32Bit_IndexNode headerData)
        {
            // If nodeItemsData is shorter than the slots it claims, BlockCopy throws. The empty
            // catch then ends this node's parse and keeps the items already added.
            try
            {
                if (headerData.nodeLevel == 0 && headerData.itemSize == 16)
                {
                    // One scratch buffer is refilled for every slot. Each item's constructor must
                    // therefore read or copy the bytes rather than keep the array.
                    byte[] array = new byte[16];
                    for (int i = 0; i < (int)headerData.maximumItems; i++)
                    {
                        Buffer.BlockCopy(headerData.nodeItemsData, i * 16, array, 0, array.Length);
                        _32Bit_DescriptorItem item = new _32Bit_DescriptorItem(array);
                        if (i >= headerData.numberOfItems)
                        {
                            AddLostDescriptorItem32(ref pstObj, item);
                        }
                        else
                        {
                            AddDescriptorItem32(ref pstObj, item);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same scheme as the 32-bit reader, with 32-byte entries.
        /// </summary>
        private static void ReadDescriptorItems64(ref PSTRepairReader pstObj, _64Bit_IndexNode headerData)
        {
            try
            {
                if (headerData.nodeLevel == 0 && headerData.itemSize == 32)
                {
                    byte[] array = new byte[32];
                    for (int i = 0; i < (int)headerData.maximumItems; i++)
                    {
                        Buffer.BlockCopy(headerData.nodeItemsData, i * 32, array, 0, array.Length);
                        _64Bit_DescriptorItem item = new _64Bit_DescriptorItem(array);
                        if (i >= headerData.numberOfItems)
                        {
                            AddLostDescriptorItem64(ref pstObj, item);
                        }
                        else
                        {
                            AddDescriptorItem64(ref pstObj, item);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The caller's reader is passed by ref, but only its dictionaries are changed.
        /// </summary>
        public static void Read32BitItems(ref PSTRepairReader pstObj, _32Bit_IndexNode headerData)
        {
            ReadDescriptorItems32(ref pstObj, headerData);
        }

        public static void Read64BitItems(ref PSTRepairReader pstObj, _64Bit_IndexNode headerData)
        {
            ReadDescriptorItems64(ref pstObj, headerData);
        }
    }
}
