/*
 * Turns an LZFU-compressed message body into HTML. DecodeLZFU parses the header and then either
 * takes the bytes after it as they are or expands them with a 4096-byte sliding dictionary. The
 * result goes to SmartRTFToHTML through TryGetSmartTrimmedHtml. IsLZFU uses the same header check
 * to tell whether a buffer is in this form. The dictionary is seeded from rtfString, which the
 * static constructor loads once from StringTable.
 */
#region Using Directives

using OSTRepairWizard.RTFConversion;
using StringResources;

#endregion Using Directives

namespace OSTRepairWizard
{
    /// <summary>
    /// LZFU compression
    /// </summary>
    public class LZFUCompression
    {
        /// <summary>
        /// Its ASCII bytes preload the start of every dictionary, so back-references can point into
        /// it before any output exists.
        /// </summary>
        public static string rtfString;


        static LZFUCompression()
        {
            rtfString = StringTable.GetString(162);
        }


        /// <summary>
        /// Returns the converted HTML body, or null when the conversion throws for any reason.
        /// </summary>
        private static string TryGetSmartTrimmedHtml(byte[] decompressedData)
        {
            try
            {
                var rtfConv = new SmartRTFToHTML(decompressedData);
                return rtfConv.htmlBody;
            }
            catch
            {
            }

            return null;
        }



        public static string DecodeLZFU(PSTRepairArrayManipulation arrayObj)
        {
            byte[] initialDictionary = System.Text.Encoding.ASCII.GetBytes(rtfString);
            arrayObj.Position = 0;
            var header = new LZFUHeader(arrayObj);
            var decompressedData = new byte[header.uncompressedSize];

            try
            {
                // First magic value: the data is not compressed, so the bytes after the header are
                // converted directly.
                if (header.magic == StringTable.GetString(144))
                {
                    // Takes the array length minus 16 bytes, starting wherever parsing the header
                    // left Position.
                    decompressedData = arrayObj.ReadBytes(arrayObj.array.Length - 16);

                    return TryGetSmartTrimmedHtml(decompressedData);
                }

                // Any magic other than the two table strings gives null.
                if (header.magic != StringTable.GetString(153))
                    return null;

                int currOffSet = 0;
                var dictionary = new byte[4096];
                System.Buffer.BlockCopy(initialDictionary, 0, dictionary, 0, initialDictionary.Length);
                // New bytes are written just after the seed text, and writeOffSet wraps modulo
                // 4096, so the dictionary works as a ring.
                int writeOffSet = initialDictionary.Length;
                for (int readOffSet = 16;
                     readOffSet < arrayObj.array.Length - 7;)
                {
                    // Each flag byte governs the next eight tokens, lowest bit first.
                    byte flagBits = arrayObj.ReadByte(true);

                    for (int k = 0; k < 8; k++)
                    {
                        // check for the flag bit
                        if (((flagBits >> k) & 0x1) != 1)
                        {
                            // A clear bit marks a literal: ReadByte(false) fills the dictionary
                            // slot and ReadByte(true) fills the output slot.
                            dictionary[writeOffSet] = arrayObj.ReadByte(false);
                            writeOffSet++;
                            writeOffSet = writeOffSet % 4096;

                            decompressedData[currOffSet++] = arrayObj.ReadByte(true);
                            continue;
                        }

                        // read the reference
                        int highByte = arrayObj.ReadByte(true) & 0xFF;
                        int lowByte = arrayObj.ReadByte(true) & 0xFF;
                        // A set bit reads a 2-byte reference made of a 12-bit dictionary offset
                        // and a 4-bit length. For example, bytes 0x12 0x34 give offset
                        // (0x12<<4)|(0x34>>4) = 0x123 and length 4+2 = 6.
                        int readReferenceValue = (highByte << 4) | (lowByte >> 4);
                        readReferenceValue &= 4096 - 1;

                        int repeatValue = (lowByte & 0x0F);
                        repeatValue += 2;

                        for (int i = 0; i < repeatValue; i++)
                        {
                            // Bytes are copied one at a time and written back into the dictionary,
                            // so a run may reuse bytes it has just produced.
                            int pos = (readReferenceValue + i);
                            pos %= 4096;

                            decompressedData[currOffSet++] = dictionary[pos];
                            dictionary[writeOffSet] = dictionary[pos];
                            writeOffSet++;
                            writeOffSet = writeOffSet % 4096;
                        }
                    }
                }
            }
            catch
            {
                // On any exception, such as a read or write past a buffer end, the bytes decoded
                // so far are still converted.
                return TryGetSmartTrimmedHtml(decompressedData);
            }

            return TryGetSmartTrimmedHtml(decompressedData);
        }



        public static bool IsLZFU(PSTRepairArrayManipulation src)
        {
            // A null array is never treated as LZFU. Otherwise the header magic must match either
            // of the two table strings.
            if (src.array != null)
            {
                LZFUHeader header = new LZFUHeader(src);
                if (header.magic == StringTable.GetString(144))
                    return true;
                if (header.magic == StringTable.GetString(153))
                    return true;
            }

            return false;
        }
    }
}
