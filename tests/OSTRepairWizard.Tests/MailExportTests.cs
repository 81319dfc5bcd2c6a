/*
 * Runs the sample mailbox through ExportHarness to each mail output type and reads the files back.
 * MimeKit reads EML, MBOX and the .multipart MHTML file, MsgReader reads MSG, and HTML, text,
 * vCard and calendar output are read as plain text. Exported does the usual scan, Inbox check and
 * export, then returns an undisposed harness that the test disposes with using. Other tests build
 * the harness themselves to change the mailbox or the output folder. Failure tests inspect
 * h.Messages, the message-box texts the harness gathered while closing the boxes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using Xunit;
using Xunit.Abstractions;

namespace OSTRepairWizard.Tests
{
    /// <summary>The mail exports, each started from the output step as the Next button starts it.</summary>
    public class MailExportTests
    {
        readonly ITestOutputHelper log;

        public MailExportTests(ITestOutputHelper log)
        {
            this.log = log;
        }

        /// <summary>
        /// Returns all files under the output folder, or an empty array when the folder was never
        /// made, after logging them and the box texts. It keeps only the paths ending with the
        /// given ending.
        /// </summary>
        string[] Written(ExportHarness h, string ending)
        {
            string[] files = Directory.Exists(h.Output) ? Directory.GetFiles(h.Output, "*", SearchOption.AllDirectories) : new string[0];
            foreach (string f in files) log.WriteLine(f);
            foreach (string m in h.Messages) log.WriteLine("box: " + m);
            return files.Where(f => f.EndsWith(ending)).ToArray();
        }

        /// <summary>
        /// Scan uses the backslash path only when a thread body is started directly, because
        /// AppendToMboxFiles names its output after the text past the last backslash. The caller
        /// owns the returned harness.
        /// </summary>
        ExportHarness Exported(int outputType, int fileNameOption = 0, string body = null)
        {
            var h = new ExportHarness(SampleMailboxes.OneEmail());
            h.Scan(body != null);
            h.Check("Inbox");
            h.Export(outputType, fileNameOption, null, body);
            return h;
        }

        /// <summary>
        /// Shared checks for every MimeKit-readable format: subject, single sender and recipient,
        /// the plain body or, when there is none, the HTML body, and exactly one attachment whose
        /// decoded bytes, read as ASCII, equal the sample text.
        /// </summary>
        static void AssertIsTheEmail(MimeMessage m)
        {
            Assert.Equal("Quarterly report", m.Subject);
            Assert.Equal("alice@example.com", m.From.Mailboxes.Single().Address);
            Assert.Equal("bob@example.com", m.To.Mailboxes.Single().Address);
            Assert.Contains("please find the quarterly report attached", m.TextBody ?? m.HtmlBody);
            MimePart a = Assert.Single(m.Attachments.OfType<MimePart>());
            Assert.Equal("report.txt", a.FileName);
            using (var s = new MemoryStream())
            {
                // DecodeTo undoes the transfer encoding, such as base64, so the raw bytes can be
                // compared.
                a.Content.DecodeTo(s);
                Assert.Equal(SampleMailboxes.AttachmentText, Encoding.ASCII.GetString(s.ToArray()));
            }
        }

        /// <summary>
        /// Type 1 with file-name format 8: the name must start with the year-first date and end
        /// with the subject.
        /// </summary>
        [Fact]
        public void MsgExportWritesOneMsgPerEmail()
        {
            using (var h = Exported(1, 8))
            {
                string path = Assert.Single(Written(h, ".msg"));
                // file-name format 8: year-month-day_sender_subject
                Assert.StartsWith("2024-5-6_", Path.GetFileName(path));
                Assert.EndsWith("_Quarterly report.msg", path);
                using (var msg = new MsgReader.Outlook.Storage.Message(path))
                {
                    Assert.Equal("Quarterly report", msg.Subject);
                    Assert.Equal("alice@example.com", msg.Sender.Email);
                    Assert.Contains("please find the quarterly report attached", msg.BodyText);
                    // MsgReader's attachment list can hold embedded messages too, so the entry's
                    // type is checked before its name and data are read.
                    var a = Assert.IsType<MsgReader.Outlook.Storage.Attachment>(Assert.Single(msg.Attachments));
                    Assert.Equal("report.txt", a.FileName);
                    Assert.Equal(SampleMailboxes.AttachmentText, Encoding.ASCII.GetString(a.Data));
                }
            }
        }

        /// <summary>
        /// The first export targets a folder under the mailbox file, which cannot be created; one
        /// distinct box text and no .msg show it stopped. A second export to the normal folder must
        /// then succeed, proving the failure left the window able to start again.
        /// </summary>
        [Fact]
        public void ExportToAnOutputFolderThatCannotBeMadeSaysSoAndCanBeStartedAgain()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan();
                h.Check("Inbox");
                h.Export(1, 8, Path.Combine(h.MailboxPath, "out"));
                Assert.Single(h.Messages.Distinct());
                Assert.Empty(Written(h, ".msg"));

                h.Export(1, 8);
                Assert.Single(Written(h, ".msg"));
            }
        }

        [Fact]
        public void EmlExportWritesOneEmlPerEmailInItsFolder()
        {
            using (var h = Exported(2))
            {
                string path = Assert.Single(Written(h, ".eml"));
                // Each mail is written under a directory named after its folder.
                Assert.Contains(Path.DirectorySeparatorChar + "Inbox", path);
                AssertIsTheEmail(MimeMessage.Load(path));
            }
        }

        /// <summary>
        /// Output into the folder above the source's name (as on Windows, the source folder): the folder named after the
        /// mailbox file can't be made where that file is, so the summary names the mailbox that failed.
        /// </summary>
        [Fact]
        public void EmlExportThatCannotMakeTheMailboxFolderNamesTheMailboxInTheSummary()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan(true);
                h.Check("Inbox");
                h.Export(2, output: h.Root);
                h.WaitWhile(() => h.Messages.Count == 0); // a quick failure can end before Export takes the thread
                foreach (string m in h.Messages) log.WriteLine("box: " + m);
                // Scan's backslash form makes the location Root\source/mailbox.ost, so a summary
                // that names it contains source/mailbox.ost.
                Assert.Contains(h.Messages, m => m.Contains("files generated") && m.Contains("source/mailbox.ost"));
            }
        }

        /// <summary>
        /// HTML output writes header lines as name:value with no space, including the attachments
        /// line.
        /// </summary>
        [Fact]
        public void HtmlExportWritesTheHeadersAndTheHtmlBody()
        {
            using (var h = Exported(6))
            {
                string html = File.ReadAllText(Assert.Single(Written(h, ".html")));
                Assert.Contains("Subject:Quarterly report", html);
                Assert.Contains("alice@example.com", html);
                Assert.Contains("Attachments_Name:report.txt,", html);
                Assert.Contains("please find the quarterly report attached", html);
            }
        }

        /// <summary>
        /// MHTML is written with a .multipart extension and loads as a MIME message with an HTML
        /// body.
        /// </summary>
        [Fact]
        public void MhtmlExportWritesAMultipartFile()
        {
            using (var h = Exported(7))
            {
                MimeMessage m = MimeMessage.Load(Assert.Single(Written(h, ".multipart")));
                Assert.Equal("Quarterly report", m.Subject);
                Assert.Contains("please find the quarterly report attached", m.HtmlBody);
            }
        }

        /// <summary>
        /// One mbox per folder, named after the folder's directory. The stream must end after one
        /// message, so nothing else was written to it.
        /// </summary>
        [Fact]
        public void MboxExportWritesOneMboxPerFolder()
        {
            using (var h = Exported(5))
            {
                string path = Assert.Single(Written(h, ".mbox"));
                Assert.EndsWith(Path.Combine("Top of Personal Folders", "Inbox (1)", "Inbox (1).mbox"), path);
                using (var stream = File.OpenRead(path))
                {
                    var parser = new MimeParser(stream, MimeFormat.Mbox);
                    AssertIsTheEmail(parser.ParseMessage());
                    Assert.True(parser.IsEndOfStream);
                }
            }
        }

        [Fact]
        public void TextExportWritesTheEmailAsText()
        {
            using (var h = Exported(8))
            {
                // The attachment also ends in .txt, so the mail's text file is picked by its date
                // suffix and the attachment by its name.
                string text = File.ReadAllText(Assert.Single(Written(h, "6-5-2024.txt")));
                Assert.Contains("Quarterly report", text);
                Assert.Contains("please find the quarterly report attached", text);
                Assert.Equal(SampleMailboxes.AttachmentText, File.ReadAllText(Assert.Single(Written(h, "report.txt"))));
            }
        }

        /// <summary>
        /// Contacts and Calendar are checked but Inbox is not, so no .eml may appear. Each item
        /// carries only the properties the assertions look for.
        /// </summary>
        [Fact]
        public void ContactsAreWrittenAsVCardAndAppointmentsAsIcs()
        {
            PstFile file = SampleMailboxes.OneEmail();
            PstFolder top = file.Root.Folders[0];
            var contact = new PstMessage { MessageClass = "IPM.Contact", Subject = "Carol Copy" };
            contact.Properties.Add(PstProp.Str(0x3001, "Carol Copy"));
            contact.Properties.Add(PstProp.Str(0x3A06, "Carol"));
            contact.Properties.Add(PstProp.Str(0x3A11, "Copy"));
            contact.Properties.Add(PstProp.Str(0x804B, "carol@example.com"));
            top.Add(new PstFolder("Contacts", "IPF.Contact")).Messages.Add(contact);
            var meeting = new PstMessage { MessageClass = "IPM.Appointment", Subject = "Budget meeting" };
            meeting.Properties.Add(PstProp.Str(0x0070, "Budget meeting"));
            meeting.Properties.Add(PstProp.Str(0x8023, "Room 4"));
            meeting.Properties.Add(PstProp.Time(0x0060, new DateTime(2024, 6, 3, 9, 0, 0, DateTimeKind.Utc)));
            meeting.Properties.Add(PstProp.Time(0x0061, new DateTime(2024, 6, 3, 10, 0, 0, DateTimeKind.Utc)));
            top.Add(new PstFolder("Calendar", "IPF.Appointment")).Messages.Add(meeting);
            using (var h = new ExportHarness(file))
            {
                h.Scan();
                h.Check("Contacts", "Calendar");
                h.Export(2);
                // the pipeline names a contact's vCard "msg<i>.msg" and gathers a folder's appointments in Vcalendar.vcs
                string vcard = File.ReadAllText(Assert.Single(Written(h, ".msg")));
                Assert.Contains("BEGIN:VCARD", vcard);
                Assert.Contains("FN:Carol Copy", vcard);
                Assert.Contains("carol@example.com", vcard);
                string ics = File.ReadAllText(Assert.Single(Written(h, "Vcalendar.vcs")));
                Assert.Contains("BEGIN:VEVENT", ics);
                Assert.Contains("SUMMARY:Budget meeting", ics);
                Assert.Contains("LOCATION:Room 4", ics);
                // Only the date part of DTSTART is matched, leaving the time of day and zone
                // unchecked.
                Assert.Contains("DTSTART:20240603T", ics);
                Assert.Empty(Written(h, ".eml"));
            }
        }

        /// <summary>
        /// Adds mails 2 through 26, 25 more beside the sample's one, 26 in all. The unregistered
        /// export writes only 25 of them.
        /// </summary>
        [Fact]
        public void UnregisteredTrialExportsTwentyFiveEmailsOfAFolder()
        {
            PstFile file = SampleMailboxes.OneEmail();
            PstFolder inbox = file.Root.Folders[0].Folders[0];
            for (int n = 2; n <= 26; n++)
                inbox.Messages.Add(new PstMessage { Subject = "Mail " + n, SenderName = "Alice Sender", SenderEmail = "alice@example.com", Body = "Text " + n });
            using (var h = new ExportHarness(file))
            {
                h.Scan();
                h.Check("Inbox");
                h.Export(2);
                Assert.Equal(25, Written(h, ".eml").Length);
            }
        }

        /// <summary>
        /// The output folder lies under the mailbox file, so the folder AppendToMboxFiles writes
        /// into cannot be created.
        /// </summary>
        [Fact]
        public void MboxAppendExportThatCannotMakeAFilesFolderSaysSo()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan(true);
                h.Check("Inbox");
                // the output folder typed under the mailbox file, so the file's folder cannot be made
                h.Export(14, 0, Path.Combine(h.MailboxPath, "out"), "AppendToMboxFiles");
                // the folder's error, then the summary
                Assert.Equal(2, h.Messages.Distinct().Count());
                Assert.DoesNotContain("Destination folder", h.Messages[0]);
            }
        }

        /// <summary>
        /// Index 14 writes under the profile folder; its blank hidden names leave HandleNextClick no valid file name,
        /// so the test starts AppendToMboxFiles, the thread HandleNextClick names for it, on the typed output folder, twice.
        /// </summary>
        [Fact]
        public void MboxAppendExportAddsToTheFolderMboxOnEachRun()
        {
            // Exported runs the append once. The second run passes no output, but because a body
            // is given, Export types h.Output again, so both runs write to the same file.
            using (var h = Exported(14, 0, "AppendToMboxFiles"))
            {
                h.Export(14, 0, null, "AppendToMboxFiles");
                // The mbox has no extension: it takes the folder's directory name and sits under
                // mailbox.ost.sbd, in a folder named after the top folder plus _MBOX.
                string inbox = Assert.Single(Written(h, "Inbox (1)"));
                Assert.EndsWith(Path.Combine("mailbox.ost.sbd", "Top of Personal Folders_MBOX", "Inbox (1)"), inbox);
                using (var stream = File.OpenRead(inbox))
                {
                    // The same mail twice, then the end of the stream, shows the second run
                    // appended to the file rather than replacing it.
                    var parser = new MimeParser(stream, MimeFormat.Mbox);
                    AssertIsTheEmail(parser.ParseMessage());
                    AssertIsTheEmail(parser.ParseMessage());
                    Assert.True(parser.IsEndOfStream);
                }
            }
        }
    }
}
