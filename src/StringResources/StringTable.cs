/*
 * Holds the strings used elsewhere, such as the LZFU header checks, as one byte block taken from
 * an embedded assembly resource. The static constructor finds the resource by a Base64-stored
 * name, decodes it through EmbeddedDataDecoder, and keeps the result for the process lifetime.
 * GetString reads a length-prefixed UTF-16 string at a byte offset.
 */
#region Using Directives

using System;
using System.IO;
using System.Reflection;
using System.Text;

#endregion Using Directives

namespace StringResources
{
    /// <summary>
    /// Holds the strings stored in the embedded resource
    /// </summary>
    internal class StringTable
    {
        internal static readonly byte[] resourceBytes;


        static StringTable()
        {
            string resourceName = "T1NUUmVwYWlyV2l6YXJkJA==";
            // The resource name is kept Base64-encoded and turned back into UTF-8 text before
            // lookup.
            byte[] nameBytes = Convert.FromBase64String(resourceName);
            resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            resourceBytes = EmbeddedDataDecoder.Decode(97L, stream);
        }


        /// <summary>
        /// Reads the string stored at the given offset
        /// </summary>
        /// <param name="offset">Pass the offset of the string</param>
        /// <returns>Returns the string</returns>
        internal static string GetString(int offset)
        {
            int length;
            // The top bits of the first byte choose a 1-, 2- or 4-byte length. For example, 0x05
            // means 5 with text at offset+1, and 0x81 0x10 means (0x01<<8)|0x10 = 272 with text at
            // offset+2.
            int first = resourceBytes[offset];
            if ((first & 0x80) == 0)
            {
                length = first;
                offset++;
            }
            else if ((first & 0x40) == 0)
            {
                length = (first & 0x7F) << 8;
                length |= resourceBytes[offset + 1];
                offset += 2;
            }
            else
            {
                length = (first & 0x3F) << 24;
                length |= resourceBytes[offset + 1] << 16;
                length |= resourceBytes[offset + 2] << 8;
                length |= resourceBytes[offset + 3];
                offset += 4;
            }

            // A zero length gives an empty string.
            if (length < 1)
                return string.Empty;

            // The length counts bytes, not characters, so 10 bytes decode to 5 UTF-16 characters.
            // Interning lets repeated lookups share a single instance.
            string value = Encoding.Unicode.GetString(resourceBytes, offset, length);
            return string.Intern(value);
        }
    }
}
