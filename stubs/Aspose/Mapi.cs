// A small stand-in for Aspose.Email's MAPI message side (MapiMessage, its attachments, flags and
// conversion options, the MapiCalendar item), handing MSG writing on to MsgKit and the mail data
// on to the MailMessage stand-in (MimeKit). Only the members the program calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Calendar;

namespace Aspose.Email.Mapi
{
    /// <summary>An item a mailbox folder can hold: a message, a contact or a calendar item.</summary>
    public interface IMapiMessageItem
    {
    }

    public enum MapiMessageFlags
    {
        MSGFLAG_READ = 0x1,
        MSGFLAG_UNMODIFIED = 0x2,
        MSGFLAG_SUBMIT = 0x4,
        MSGFLAG_UNSENT = 0x8,
        MSGFLAG_HASATTACH = 0x10
    }

    /// <summary>Options of MapiMessage.FromMailMessage; the stand-in always writes Unicode MSG.</summary>
    public class MapiConversionOptions
    {
        public static MapiConversionOptions UnicodeFormat { get { return new MapiConversionOptions(); } }
    }

    /// <summary>An attachment of a MAPI message: its names and bytes.</summary>
    public class MapiAttachment
    {
        private readonly byte[] data;

        internal MapiAttachment(string name, byte[] data)
        {
            LongFileName = name;
            DisplayName = name;
            FileName = name;
            this.data = data;
        }

        public string LongFileName { get; set; }

        public string DisplayName { get; set; }

        public string FileName { get; set; }

        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, data);
        }
    }

    public class MapiAttachmentCollection : List<MapiAttachment>
    {
    }

    /// <summary>
    /// A MAPI (Outlook) message made from a MailMessage. Save writes it as an MSG file through
    /// MsgKit; the mail fields are kept as the MailMessage they came from.
    /// </summary>
    public class MapiMessage : IMapiMessageItem
    {
        private readonly MailMessage mail;

        private MapiMessage(MailMessage mail)
        {
            this.mail = mail;
            Attachments = new MapiAttachmentCollection();
            foreach (Attachment attachment in mail.Attachments)
                Attachments.Add(new MapiAttachment(attachment.Name, attachment.Data));
        }

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            return new MapiMessage(message.Clone());
        }

        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
        {
            return FromMailMessage(message);
        }

        public MapiMessageFlags Flags { get; private set; }

        public string Subject { get { return mail.Subject ?? string.Empty; } }

        public string BodyHtml { get { return mail.HtmlBody ?? string.Empty; } }

        public string DisplayTo { get { return Display(mail.To); } }

        public string DisplayCc { get { return Display(mail.CC); } }

        public string DisplayBcc { get { return Display(mail.Bcc); } }

        public MapiAttachmentCollection Attachments { get; private set; }

        public void SetMessageFlags(MapiMessageFlags flags)
        {
            Flags = flags;
        }

        public void Save(string fileName)
        {
            mail.Save(fileName, SaveOptions.DefaultMsgUnicode);
        }

        internal byte[] ToMsgBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                mail.Save(stream, SaveOptions.DefaultMsgUnicode);
                return stream.ToArray();
            }
        }

        public MailMessage ToMailMessage(MailConversionOptions options)
        {
            return mail.Clone();
        }

        /// <summary>
        /// The typed item the message holds. A message made from mail is a note, so it is
        /// returned as itself.
        /// </summary>
        public IMapiMessageItem ToMapiMessageItem()
        {
            return this;
        }

        /// <summary>MAPI's display list: names (or addresses) joined with "; ".</summary>
        private static string Display(MailAddressCollection addresses)
        {
            if (addresses == null)
                return string.Empty;
            return string.Join("; ", addresses.Select(a => string.IsNullOrEmpty(a.DisplayName) ? a.Address : a.DisplayName));
        }
    }

    /// <summary>A calendar item; Save writes it as iCalendar text.</summary>
    public class MapiCalendar : IMapiMessageItem
    {
        public MapiCalendar(string location, string summary, string description, DateTime startDate, DateTime endDate)
        {
            Location = location;
            Subject = summary;
            Body = description;
            StartDate = startDate;
            EndDate = endDate;
        }

        public string Location { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public void Save(string fileName, AppointmentSaveFormat format)
        {
            File.WriteAllBytes(fileName, ToIcsBytes());
        }

        internal byte[] ToIcsBytes()
        {
            Appointment appointment = new Appointment(Location, StartDate, EndDate, null, new MailAddressCollection());
            appointment.Summary = Subject;
            appointment.Description = Body;
            return Encoding.UTF8.GetBytes(IcsText.Write(appointment));
        }
    }
}
