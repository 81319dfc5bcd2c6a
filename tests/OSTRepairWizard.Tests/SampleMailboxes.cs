using System;
using System.Text;

namespace OSTRepairWizard.Tests
{
    /// <summary>Mailbox models the tests write with PstFileWriter.</summary>
    internal static class SampleMailboxes
    {
        public const string StoreName = "Test Mailbox";
        public const string AttachmentText = "Quarterly figures: revenue 100, costs 60, profit 40. End of report.";

        /// <summary>
        /// Root folder -> "Top of Personal Folders" -> Inbox (one email), Sent Items, Deleted Items.
        /// The email has subject, sender, To and Cc, a text and an HTML body and one attachment.
        /// </summary>
        public static PstFile OneEmail()
        {
            var file = new PstFile { DisplayName = StoreName };
            PstFolder top = file.Root.Add(new PstFolder("Top of Personal Folders"));
            PstFolder inbox = top.Add(new PstFolder("Inbox", "IPF.Note"));
            top.Add(new PstFolder("Sent Items", "IPF.Note"));
            top.Add(new PstFolder("Deleted Items", "IPF.Note"));

            var mail = new PstMessage
            {
                Subject = "Quarterly report",
                SenderName = "Alice Sender",
                SenderEmail = "alice@example.com",
                Body = "Hello Bob,\r\nplease find the quarterly report attached.\r\nRegards, Alice",
                HtmlBody = "<html><body><p>Hello Bob,</p><p>please find the quarterly report attached.</p><p>Regards, Alice</p></body></html>",
            };
            mail.Recipients.Add(new PstRecipient("Bob Receiver", "bob@example.com", PstRecipient.To));
            mail.Recipients.Add(new PstRecipient("Carol Copy", "carol@example.com", PstRecipient.Cc));
            mail.Attachments.Add(new PstAttachment("report.txt", Encoding.ASCII.GetBytes(AttachmentText)) { MimeType = "text/plain" });
            inbox.Messages.Add(mail);
            return file;
        }

        /// <summary>The one-email sample with a Contacts folder (one contact) and a Calendar folder (one appointment).</summary>
        public static PstFile MailContactAndAppointment()
        {
            PstFile file = OneEmail();
            PstFolder top = file.Root.Folders[0];
            var contact = new PstMessage { MessageClass = "IPM.Contact", Subject = "Dana Contact" };
            contact.Properties.Add(PstProp.Str(0x3001, "Dana Contact"));   // PidTagDisplayName
            contact.Properties.Add(PstProp.Str(0x3A06, "Dana"));           // PidTagGivenName
            contact.Properties.Add(PstProp.Str(0x3A11, "Contact"));        // PidTagSurname
            top.Add(new PstFolder("Contacts", "IPF.Contact")).Messages.Add(contact);
            var appointment = new PstMessage { MessageClass = "IPM.Appointment", Subject = "Planning" };
            appointment.Properties.Add(PstProp.Time(0x0060, new DateTime(2024, 6, 3, 9, 0, 0, DateTimeKind.Utc)));   // PidTagStartDate
            appointment.Properties.Add(PstProp.Time(0x0061, new DateTime(2024, 6, 3, 10, 30, 0, DateTimeKind.Utc))); // PidTagEndDate
            top.Add(new PstFolder("Calendar", "IPF.Appointment")).Messages.Add(appointment);
            return file;
        }
    }
}
