// A small stand-in for Aspose.Email's mail message (MailMessage, addresses, attachments, linked
// resources, save options, licence), handing the MIME work on to MimeKit and the MSG work on to
// MsgKit (MsgKit's own converter reads and writes MSG through MimeKit). Only the members the
// program calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Aspose.Email
{
    /// <summary>Licence stand-in: it reads nothing and grants nothing.</summary>
    public class License
    {
        /// <summary>
        /// The body is empty, so the stream is neither read nor checked, unlike Aspose.Email's
        /// License, which loads and applies the licence it is given.
        /// </summary>
        public void SetLicense(Stream stream)
        {
        }
    }

    /// <summary>One address: the address and an optional display name.</summary>
    public class MailAddress
    {
        public MailAddress(string address) : this(address, null)
        {
        }

        public MailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public string Address { get; set; }

        public string DisplayName { get; set; }

        /// <summary>Parses one address with MimeKit; text MimeKit can't read throws FormatException.</summary>
        public static explicit operator MailAddress(string address)
        {
            MailAddressCollection list = (MailAddressCollection)address;
            if (list.Count == 0)
                throw new FormatException("No address in \"" + address + "\".");
            return list[0];
        }

        internal MailboxAddress ToMailbox()
        {
            return new MailboxAddress(DisplayName ?? string.Empty, Address ?? string.Empty);
        }

        /// <summary>"Name &lt;address&gt;", or the address alone when there is no other name.</summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(DisplayName) || DisplayName == Address)
                return Address ?? string.Empty;
            if (string.IsNullOrEmpty(Address))
                return DisplayName;
            return DisplayName + " <" + Address + ">";
        }

        internal static MailAddress From(MailboxAddress mailbox)
        {
            return new MailAddress(mailbox.Address, mailbox.Name == mailbox.Address ? null : mailbox.Name);
        }
    }

    /// <summary>A list of addresses, shown comma-separated.</summary>
    public class MailAddressCollection : List<MailAddress>
    {
        /// <summary>Parses an address list (',' or ';' separated) with MimeKit.</summary>
        public static explicit operator MailAddressCollection(string addresses)
        {
            if (addresses == null)
                throw new ArgumentNullException("addresses");
            InternetAddressList list;
            if (InternetAddressList.TryParse(addresses.Replace(';', ','), out list))
                return From(list);
            // Display names without addresses (as the mailbox reader gives Cc and Bcc) stay names.
            MailAddressCollection names = new MailAddressCollection();
            foreach (string name in addresses.Split(';', ','))
                if (name.Trim().Length > 0)
                    names.Add(new MailAddress(string.Empty, name.Trim()));
            return names;
        }

        internal void AddTo(InternetAddressList list)
        {
            foreach (MailAddress address in this)
                list.Add(address.ToMailbox());
        }

        internal static MailAddressCollection From(InternetAddressList list)
        {
            MailAddressCollection result = new MailAddressCollection();
            foreach (MailboxAddress mailbox in list.Mailboxes)
                result.Add(MailAddress.From(mailbox));
            return result;
        }

        public override string ToString()
        {
            return string.Join(", ", this.Select(a => a.ToString()));
        }
    }

    /// <summary>A file attached to a message; the file's bytes are read when it is created.</summary>
    public class Attachment
    {
        public Attachment(string fileName)
            : this(fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1), File.ReadAllBytes(fileName))
        {
        }

        internal Attachment(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; set; }

        internal byte[] Data { get; private set; }
    }

    public class AttachmentCollection : List<Attachment>
    {
    }

    /// <summary>A resource the HTML body refers to by content id (an inline image, say).</summary>
    public class LinkedResource
    {
        internal LinkedResource(string name, string mediaType, string contentId, byte[] data)
        {
            ContentType = new System.Net.Mime.ContentType(string.IsNullOrEmpty(mediaType) ? "application/octet-stream" : mediaType);
            ContentType.Name = name;
            ContentId = contentId;
            Data = data;
        }

        public System.Net.Mime.ContentType ContentType { get; private set; }

        public string ContentId { get; set; }

        internal byte[] Data { get; private set; }

        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, Data);
        }
    }

    public class LinkedResourceCollection : List<LinkedResource>
    {
    }

    /// <summary>The output formats MailMessage.Save knows.</summary>
    public class SaveOptions
    {
        internal enum Kind { Eml, Msg, Mhtml, Html }

        private SaveOptions(Kind format)
        {
            Format = format;
        }

        internal Kind Format { get; private set; }

        public static SaveOptions DefaultEml { get { return new SaveOptions(Kind.Eml); } }

        public static SaveOptions DefaultMsgUnicode { get { return new SaveOptions(Kind.Msg); } }

        public static SaveOptions DefaultMhtml { get { return new SaveOptions(Kind.Mhtml); } }

        public static SaveOptions DefaultHtml { get { return new SaveOptions(Kind.Html); } }
    }

    /// <summary>Options of MapiMessage.ToMailMessage; the stand-in keeps the flag only.</summary>
    public class MailConversionOptions
    {
        public bool ConvertAsTnef { get; set; }
    }

    /// <summary>
    /// A mail message held as plain fields. Save writes EML and MHTML through MimeKit, MSG through
    /// MsgKit, HTML as the body alone; Load reads EML (MimeKit) or MSG (MsgKit, then MimeKit).
    /// </summary>
    public class MailMessage
    {
        public MailMessage()
        {
            To = new MailAddressCollection();
            CC = new MailAddressCollection();
            Bcc = new MailAddressCollection();
            Attachments = new AttachmentCollection();
            LinkedResources = new LinkedResourceCollection();
            // BodyEncoding is only stored here and is never read when saving, so MimeKit picks the
            // charset of the text parts itself, unlike Aspose.Email, which uses this encoding for
            // the body.
            BodyEncoding = Encoding.UTF8;
        }

        public MailAddress From { get; set; }

        public MailAddressCollection To { get; set; }

        public MailAddressCollection CC { get; set; }

        public MailAddressCollection Bcc { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string HtmlBody { get; set; }

        public Encoding BodyEncoding { get; set; }

        /// <summary>The sent date; DateTime.MinValue when the message has none.</summary>
        public DateTime Date { get; set; }

        public AttachmentCollection Attachments { get; private set; }

        public LinkedResourceCollection LinkedResources { get; private set; }

        public static MailMessage Load(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return Load(stream);
            }
        }

        internal static MailMessage Load(Stream stream)
        {
            byte[] data;
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                data = copy.ToArray();
            }
            if (MsgFormat.IsMsg(data))
                data = MsgFormat.ToEml(data);
            using (MemoryStream eml = new MemoryStream(data))
            {
                return FromMime(MimeMessage.Load(eml));
            }
        }

        public void Save(string fileName, SaveOptions options)
        {
            using (FileStream stream = File.Create(fileName))
            {
                Save(stream, options);
            }
        }

        internal void Save(Stream stream, SaveOptions options)
        {
            switch (options.Format)
            {
                case SaveOptions.Kind.Msg:
                    byte[] msg = MsgFormat.FromEml(ToMimeBytes(false));
                    stream.Write(msg, 0, msg.Length);
                    break;
                case SaveOptions.Kind.Html:
                    byte[] html = Encoding.UTF8.GetBytes(HtmlText());
                    stream.Write(html, 0, html.Length);
                    break;
                default:
                    ToMime(options.Format == SaveOptions.Kind.Mhtml).WriteTo(stream);
                    break;
            }
        }

        /// <summary>The HTML body, or the text body as escaped preformatted HTML.</summary>
        internal string HtmlText()
        {
            if (!string.IsNullOrEmpty(HtmlBody))
                return HtmlBody;
            return "<html><body><pre>" + System.Net.WebUtility.HtmlEncode(Body ?? string.Empty) + "</pre></body></html>";
        }

        internal MailMessage Clone()
        {
            MailMessage copy = (MailMessage)MemberwiseClone();
            copy.To = new MailAddressCollection();
            copy.To.AddRange(To);
            copy.CC = new MailAddressCollection();
            copy.CC.AddRange(CC);
            copy.Bcc = new MailAddressCollection();
            copy.Bcc.AddRange(Bcc);
            copy.Attachments = new AttachmentCollection();
            copy.Attachments.AddRange(Attachments);
            copy.LinkedResources = new LinkedResourceCollection();
            copy.LinkedResources.AddRange(LinkedResources);
            return copy;
        }

        internal byte[] ToMimeBytes(bool mhtml)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                ToMime(mhtml).WriteTo(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The MIME form. MHTML keeps only the HTML body (with its linked resources) as the
        /// message's main part; EML carries both bodies.
        /// </summary>
        internal MimeMessage ToMime(bool mhtml)
        {
            MimeMessage message = new MimeMessage();
            if (From != null)
                message.From.Add(From.ToMailbox());
            if (To != null)
                To.AddTo(message.To);
            if (CC != null)
                CC.AddTo(message.Cc);
            if (Bcc != null)
                Bcc.AddTo(message.Bcc);
            message.Subject = Subject ?? string.Empty;
            if (Date != DateTime.MinValue)
                message.Date = new DateTimeOffset(Date);
            else
                message.Headers.Remove(HeaderId.Date);

            BodyBuilder builder = new BodyBuilder();
            if (mhtml)
            {
                builder.HtmlBody = HtmlText();
            }
            else
            {
                builder.TextBody = Body;
                builder.HtmlBody = HtmlBody;
            }
            foreach (LinkedResource resource in LinkedResources)
            {
                MimeEntity entity = builder.LinkedResources.Add(resource.ContentType.Name ?? "resource", resource.Data, ContentType.Parse(resource.ContentType.MediaType));
                if (!string.IsNullOrEmpty(resource.ContentId))
                    entity.ContentId = resource.ContentId;
            }
            foreach (Attachment attachment in Attachments)
                builder.Attachments.Add(attachment.Name ?? "attachment", attachment.Data);
            message.Body = builder.ToMessageBody();
            return message;
        }

        internal static MailMessage FromMime(MimeMessage message)
        {
            MailMessage mail = new MailMessage();
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            if (from != null)
                mail.From = MailAddress.From(from);
            mail.To = MailAddressCollection.From(message.To);
            mail.CC = MailAddressCollection.From(message.Cc);
            mail.Bcc = MailAddressCollection.From(message.Bcc);
            mail.Subject = message.Subject;
            mail.Body = message.TextBody;
            mail.HtmlBody = message.HtmlBody;
            if (message.Headers.Contains(HeaderId.Date))
                mail.Date = message.Date.LocalDateTime;
            foreach (MimeEntity entity in message.BodyParts)
            {
                MimePart part = entity as MimePart;
                if (part == null)
                    continue;
                if (part is TextPart && !part.IsAttachment)
                    continue;
                byte[] data;
                using (MemoryStream content = new MemoryStream())
                {
                    if (part.Content != null)
                        part.Content.DecodeTo(content);
                    data = content.ToArray();
                }
                if (!part.IsAttachment && !string.IsNullOrEmpty(part.ContentId))
                    mail.LinkedResources.Add(new LinkedResource(part.FileName ?? part.ContentId, part.ContentType.MimeType, part.ContentId, data));
                else
                    mail.Attachments.Add(new Attachment(part.FileName ?? "attachment", data));
            }
            return mail;
        }
    }

    /// <summary>MSG bytes to and from MIME bytes, through MsgKit's converter.</summary>
    internal static class MsgFormat
    {
        private static readonly byte[] Signature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        public static bool IsMsg(byte[] data)
        {
            return data.Length >= Signature.Length && data.Take(Signature.Length).SequenceEqual(Signature);
        }

        public static byte[] FromEml(byte[] eml)
        {
            using (MemoryStream input = new MemoryStream(eml))
            using (MemoryStream output = new MemoryStream())
            {
                MsgKit.Converter.ConvertEmlToMsg(input, output);
                return output.ToArray();
            }
        }

        public static byte[] ToEml(byte[] msg)
        {
            using (MemoryStream input = new MemoryStream(msg))
            using (MemoryStream output = new MemoryStream())
            {
                MsgKit.Converter.ConvertMsgToEml(input, output);
                return output.ToArray();
            }
        }
    }
}
