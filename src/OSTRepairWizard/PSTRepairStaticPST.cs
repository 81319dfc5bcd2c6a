using System;
using System.Collections.Generic;

namespace OSTRepairWizard
{
    /// <summary>
    /// Class includes all static methods which are required to read resources from '.pst' file.
    /// </summary>
    public class PSTRepairStaticPST
    {
        /// <summary>
        /// To get the Date and time value.
        /// </summary>
        /// <param name="array">Byte array</param>
        /// <returns>Date and time in string format</returns>
        public static string GetDateTimeValue(byte[] array)
        {
            try
            {
                // Returns null for null input, for any conversion failure, and for the 1/1/1970
                // midnight value.
                if (array != null)
                {
                    int indx = 0;
                    byte[] timeArray = new byte[array.Length];
                    // Reversing the bytes and then parsing them as hex reads the array as a
                    // little-endian integer. Bytes 01 00 00 00 00 00 00 00 give 1.
                    for (int i = array.Length - 1; i >= 0; i--)
                        // converting LittleEndian Unsigned bit to array
                        timeArray[indx++] = array[i];

                    //// Converting Time in Long
                    string timeInStr = BitConverter.ToString(timeArray).Replace("-", "");
                    long dateLongTime = Convert.ToInt64(timeInStr, 16);

                    // The value is treated as 100 ns ticks. Adding 1600 years moves the base from
                    // year 1 to 1601, so 0 becomes 1601-01-01.
                    DateTime eventTime = new DateTime(dateLongTime).AddYears(1600); // Date Converting from 1600 to 1970

                    if (eventTime != new DateTime(1970, 1, 1))
                        // Date.net supported MIN value '1/1/1970 12:00:00 AM'
                        return eventTime.ToLocalTime().ToString();
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// To Get Descriptor's Identifier value.
        /// </summary>
        /// <param name="pstType">PST type</param>
        /// <param name="arrayObj">Instance of 'PSTRepairArrayManipulation' class</param>
        /// <returns>Identifier value</returns>
        public static long GetOffsetItemIdentifier(PSTRepairType pstType, PSTRepairArrayManipulation arrayObj)
        {
            // The identifier sits 8 bytes into a 16-byte trailer at the end of the array. Position
            // is reset to 0 afterwards, so callers read from the start again.
            arrayObj.Position = arrayObj.array.Length - 16; // holds start of offset item

            switch (pstType)
            {
	            case PSTRepairType.SixtyFour:
                    arrayObj.Position = arrayObj.Position + 8;
                    long identifier64 = BitConverter.ToInt64(arrayObj.ReadBytes(8), 0);
                    arrayObj.Position = 0;
		            return identifier64;

	            case PSTRepairType.ThirtyTwo:
                    arrayObj.Position = arrayObj.Position + 8;
                    // 32-bit files store a 4-byte identifier at the same offset, widened here to
                    // long.
                    int identifier32 = BitConverter.ToInt32(arrayObj.ReadBytes(4), 0);
                    arrayObj.Position = 0;
                    return identifier32;
				// Unknown PST types yield identifier 0.
				default:
					return 0;
            }
        }

        /// <summary>
        /// This version has no try/catch, so bad input throws to the caller. Null input or the
        /// filtered 1970 value returns DateTime.MinValue.
        /// </summary>
        public static DateTime GetPSTDateTimeValue(byte[] array)
        {
            DateTime localDateTime = new DateTime();
            DateTime eventTime = new DateTime();

            if (array != null)
            {
                int indx = 0;
                byte[] timeArray = new byte[array.Length];
                for (int i = array.Length - 1; i >= 0; i--)
                    // converting LittleEndian Unsigned bit to array
                    timeArray[indx++] = array[i];

                //// Converting Time in Long
                string timeInStr = BitConverter.ToString(timeArray).Replace("-", "");
                long dateLongTime = Convert.ToInt64(timeInStr, 16);

                eventTime = new DateTime(dateLongTime).AddYears(1600); // Date Converting from 1600 to 1970

                if (eventTime != new DateTime(1970, 1, 1))
                {
                    // Date.net supported MIN value '1/1/1970 12:00:00 AM'
                    localDateTime = eventTime.ToLocalTime();
                    return localDateTime;
                }
            }

            return localDateTime;
        }

        /// <summary>
        /// Method to search Descriptor Object from the collections
        /// </summary>
        /// <param name="pstObj">Instance of 'PSTRepairReader' class</param>
        /// <param name="identifier">Identifier value</param>
        /// <param name="item">Search result</param>
        public static void SearchDescriptorObject(ref PSTRepairReader pstObj, long identifier, out _64Bit_DescriptorItem item)
        {
            item = new _64Bit_DescriptorItem();
            List<long> identifierCollection = new List<long>(pstObj._64Bit_DescriptorItems.Keys);

            // Inner collections are searched in the outer keys' sorted order, and the first inner
            // collection holding the identifier wins.
            for (int indx = 0; indx < identifierCollection.Count; indx++)
            {
                SortedDictionary<long, _64Bit_DescriptorItem> additionalItemsCollection = new SortedDictionary<long, _64Bit_DescriptorItem>();
                if (pstObj._64Bit_DescriptorItems.TryGetValue(identifierCollection[indx], out additionalItemsCollection))
                {
                    // A failed TryGetValue overwrites item with the type's default value. A miss
                    // therefore returns that default, not the fresh instance, unless the outer
                    // collection is empty.
                    if (additionalItemsCollection.TryGetValue(identifier, out item))
                        return;
                }
            }
        }

        /// <summary>
        /// 32-bit counterpart of the search above, with the same first-match rule and
        /// default-on-miss behaviour.
        /// </summary>
        public static void SearchDescriptorObject(ref PSTRepairReader pstObj, int identifier, out _32Bit_DescriptorItem item)
        {
            item = new _32Bit_DescriptorItem();
            List<int> identifierCollection = new List<int>(pstObj._32Bit_DescriptorItems.Keys);

            for (int indx = 0; indx < identifierCollection.Count; indx++)
            {
                SortedDictionary<int, _32Bit_DescriptorItem> additionalItemsCollection = new SortedDictionary<int, _32Bit_DescriptorItem>();
                if (pstObj._32Bit_DescriptorItems.TryGetValue(identifierCollection[indx], out additionalItemsCollection))
                {
                    if (additionalItemsCollection.TryGetValue(identifier, out item))
                        return;
                }
            }
        }
    }
}
