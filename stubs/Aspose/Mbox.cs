// A small stand-in for Aspose.Email's mbox writer (Aspose.Email.Storage.Mbox), writing the mboxrd
// format itself: a "From " separator line, the message as MIME text from MimeKit (LF line ends)
// with every line that matches ">*From " given one more '>', and a blank line after it.
// Only the members the program calls are here.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using MimeKit;
using MimeKit.IO;
using MimeKit.IO.Filters;

namespace Aspose.Email.Storage.Mbox
{
    public class MboxrdStorageWriter : IDisposable
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;

        /// <summary>Creates (or empties) the mbox file at the path.</summary>
        public MboxrdStorageWriter(string fileName, bool leaveOpen)
            : this(new FileStream(fileName, FileMode.Create, FileAccess.Write), false)
        {
        }

        /// <summary>Writes to the stream from its current position; closes it on Dispose unless leaveOpen.</summary>
        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        public void WriteMessage(MailMessage message)
        {
            MimeMessage mime = message.ToMime(false);
            string sender = message.From != null && !string.IsNullOrEmpty(message.From.Address) ? message.From.Address : "MAILER-DAEMON";
            DateTime date = message.Date != DateTime.MinValue ? message.Date.ToUniversalTime() : DateTime.UtcNow;
            string separator = "From " + sender.Replace(' ', '_') + " " + date.ToString("ddd MMM ", CultureInfo.InvariantCulture) + date.Day.ToString(CultureInfo.InvariantCulture).PadLeft(2) + date.ToString(" HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\n";
            byte[] bytes = Encoding.ASCII.GetBytes(separator);
            stream.Write(bytes, 0, bytes.Length);

            FormatOptions options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Unix;
            using (MemoryStream text = new MemoryStream())
            {
                mime.WriteTo(options, text);
                text.Position = 0;
                using (FilteredStream filtered = new FilteredStream(stream))
                {
                    filtered.Add(new MboxrdFromFilter());
                    text.CopyTo(filtered);
                    filtered.Flush();
                }
            }
            stream.WriteByte((byte)'\n');
            stream.Flush();
        }

        public void Dispose()
        {
            if (!leaveOpen)
                stream.Dispose();
        }
    }

    /// <summary>Quotes ">*From " at line starts with one more '>' (the mboxrd rule).</summary>
    internal class MboxrdFromFilter : IMimeFilter
    {
        private bool atLineStart = true;
        private readonly StringBuilder pending = new StringBuilder();

        public byte[] Filter(byte[] input, int startIndex, int length, out int outputIndex, out int outputLength)
        {
            MemoryStream output = new MemoryStream();
            for (int i = startIndex; i < startIndex + length; i++)
                Push(output, input[i]);
            byte[] result = output.ToArray();
            outputIndex = 0;
            outputLength = result.Length;
            return result;
        }

        public byte[] Flush(byte[] input, int startIndex, int length, out int outputIndex, out int outputLength)
        {
            MemoryStream output = new MemoryStream();
            for (int i = startIndex; i < startIndex + length; i++)
                Push(output, input[i]);
            WritePending(output, false);
            byte[] result = output.ToArray();
            outputIndex = 0;
            outputLength = result.Length;
            return result;
        }

        public void Reset()
        {
            atLineStart = true;
            pending.Clear();
        }

        /// <summary>Holds back the start of a line while it may still become ">*From ".</summary>
        private void Push(MemoryStream output, byte b)
        {
            if (!atLineStart)
            {
                output.WriteByte(b);
                if (b == (byte)'\n')
                    atLineStart = true;
                return;
            }
            pending.Append((char)b);
            string text = pending.ToString();
            string rest = text.TrimStart('>');
            if (rest.Length >= 5 || b == (byte)'\n')
            {
                WritePending(output, rest.StartsWith("From "));
                if (b == (byte)'\n')
                    atLineStart = true;
            }
            else if (!"From ".StartsWith(rest, StringComparison.Ordinal))
            {
                WritePending(output, false);
            }
        }

        private void WritePending(MemoryStream output, bool quote)
        {
            if (pending.Length == 0)
                return;
            if (quote)
                output.WriteByte((byte)'>');
            foreach (char c in pending.ToString())
                output.WriteByte((byte)c);
            atLineStart = pending[pending.Length - 1] == '\n';
            pending.Clear();
        }
    }
}
