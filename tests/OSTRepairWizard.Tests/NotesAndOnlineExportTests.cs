/*
 * Drives the main window's Notes database and online mailbox exports through an ExportHarness and
 * checks the files they write. Private members of MainWindow and the harness are reached by
 * reflection through the helpers S, Call, Wait and Set, while the harness's Get reads its controls
 * and fields. The Notes tests either replay ConvertToNsf's steps on the test thread or run it on a
 * thread of its own, and ReadDatabase parses the written text file back into documents. The online
 * tests point the export at a local folder through EWS_LOCAL_MAILBOX and inspect the .eml, .vcf
 * and .ics files that appear under it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Domino;
using MimeKit;
using Xunit;
using Xunit.Abstractions;

namespace OSTRepairWizard.Tests
{
    public class NotesAndOnlineExportTests
    {
        /// <summary>
        /// Instance members of any visibility. Every reflective lookup below uses these flags, so a
        /// member that became static would not be found and the lookup would return null.
        /// </summary>
        static readonly BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        readonly ITestOutputHelper log;

        public NotesAndOnlineExportTests(ITestOutputHelper log)
        {
            this.log = log;
        }

        /// <summary>The program's StringTable.GetString (internal to the program).</summary>
        static string S(int id)
        {
            // Finds the type by name in the program's assembly and invokes its non-public static
            // GetString with the id. A renamed type or method makes GetType or GetMethod return
            // null, and the chained call then throws NullReferenceException.
            return (string)typeof(MainWindow).Assembly.GetType("StringResources.StringTable").GetMethod("GetString", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { id });
        }

        static object Call(ExportHarness h, string method, params object[] args)
        {
            // Looks the method up by name alone, so an overloaded name throws
            // AmbiguousMatchException. The arguments must match its parameters exactly, and
            // exceptions thrown inside reach the test wrapped in TargetInvocationException.
            return typeof(MainWindow).GetMethod(method, Any).Invoke(h.Window, args);
        }

        /// <summary>The harness's wait: pumps the window and closes its message boxes while busy.</summary>
        static void Wait(ExportHarness h, Func<bool> busy)
        {
            // Goes through reflection because WaitWhile is not public; it returns only once busy
            // reports false.
            typeof(ExportHarness).GetMethod("WaitWhile", Any).Invoke(h, new object[] { busy });
        }

        static void Set(ExportHarness h, string field, object value)
        {
            // Writes the MainWindow field directly, bypassing any code the window would run when
            // it sets the field itself.
            typeof(MainWindow).GetField(field, Any).SetValue(h.Window, value);
        }

        /// <summary>One document of a database file written by the Notes stand-in (layout in stubs/Domino/NotesDatabase.cs).</summary>
        class NotesDocumentText
        {
            public string Unid, Form;
            /// <summary>
            /// Item values keyed by item name. A multi-line value keeps its lines joined by "\n".
            /// </summary>
            public Dictionary<string, string> Items = new Dictionary<string, string>();
            /// <summary>
            /// Attachment contents decoded from Base64, keyed by file name.
            /// </summary>
            public Dictionary<string, byte[]> Attachments = new Dictionary<string, byte[]>();
            /// <summary>
            /// Folder paths come from FOLDER lines, which may appear anywhere after the document
            /// they name.
            /// </summary>
            public List<string> Folders = new List<string>();
        }

        static List<NotesDocumentText> ReadDatabase(string path)
        {
            // Parses the file line by line. A DOCUMENT line starts a new current document, and
            // FORM, ITEM, ATTACHMENT and tab-indented lines attach to it. Those lines are ignored
            // before the first DOCUMENT, but FOLDER lines are not.
            var documents = new List<NotesDocumentText>();
            NotesDocumentText doc = null;
            // Name of the last ITEM read, so that tab-indented continuation lines know which value
            // to extend. END clears it, so later tab lines are ignored.
            string lastItem = null;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                if (line.StartsWith("DOCUMENT "))
                    documents.Add(doc = new NotesDocumentText { Unid = line.Substring(9) });
                else if (line.StartsWith("FORM ") && doc != null)
                    doc.Form = line.Substring(5);
                else if (line.StartsWith("ITEM ") && doc != null)
                {
                    // The name runs up to the first ": ", so names with spaces or brackets such as
                    // "BODY [text/html;charset=UTF-8]" stay whole. For "ITEM Subject: Quarterly
                    // report" the name is "Subject" and the value is "Quarterly report". A
                    // repeated name overwrites the earlier value.
                    int colon = line.IndexOf(": ");
                    lastItem = line.Substring(5, colon - 5);
                    doc.Items[lastItem] = line.Substring(colon + 2);
                }
                else if (line.StartsWith("\t") && doc != null && lastItem != null)
                    doc.Items[lastItem] += "\n" + line.Substring(1);
                else if (line.StartsWith("ATTACHMENT ") && doc != null)
                {
                    int colon = line.IndexOf(": ");
                    // The name runs from after "ATTACHMENT " up to the first ": ", and the rest
                    // must be Base64; FromBase64String throws FormatException on anything else.
                    doc.Attachments[line.Substring(11, colon - 11)] = Convert.FromBase64String(line.Substring(colon + 2));
                }
                else if (line.StartsWith("FOLDER "))
                {
                    // LastIndexOf keeps a folder path that itself contains ": " whole; the UNID is
                    // the text after the final separator.
                    int colon = line.LastIndexOf(": ");
                    string unid = line.Substring(colon + 2);
                    // The document is looked up by UNID among those read so far, so a FOLDER line
                    // must follow its DOCUMENT. Single throws if no document, or more than one,
                    // has that UNID.
                    documents.Single(d => d.Unid == unid).Folders.Add(line.Substring(7, colon - 7));
                }
                else if (line == "END")
                    lastItem = null;
            }
            return documents;
        }

        /// <summary>
        /// Saving type 10, the Notes database (list index 12). With the blank string resource ConvertToNsf stops at its
        /// Notes version check (next test), so this test sets what ConvertToNsf sets after that check
        /// and makes its per-file calls, as its code does.
        /// </summary>
        [Fact]
        public void NotesExportWritesTheEmailAsAMemoDocumentInItsFolder()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan();
                h.Check("Inbox");
                h.Next();
                h.Get<ComboBox>("OutputTypeComboBox").SelectedIndex = 12;
                h.Get<TextBox>("OutputTextBox").Text = h.Output;

                // ConvertToNsf up to its version check (its Replace of the blank entry 11075 is what throws).
                var session = new NotesSession();
                session.Initialize("");
                Set(h, "dominoSession", session);
                // The first three characters of the version string become part of the template's
                // file name below.
                string bundle = session.NotesVersion.Substring(0, 3);

                // ConvertToNsf's loop body for each source file.
                var files = h.Get<List<string>>("srcMboxFiles");
                string output = h.Get<TextBox>("OutputTextBox").Text;
                string database = null;
                // Replays the loop body once per scanned source file. database keeps only the last
                // file's path, which is the only one for this single-file sample.
                foreach (string source in files)
                {
                    // ConvertPstMails reloads the source. The folder walk below then reads the
                    // tree this reload leaves in parentFormController._PstObj.
                    Call(h, "ConvertPstMails", source);
                    string fileName = string.Empty;
                    // Takes the name after the last backslash and drops its last four characters,
                    // so "C:\mail\box.pst" gives "box". A path with no backslash leaves fileName
                    // empty.
                    int filenameindex = source.LastIndexOf('\\');
                    if (filenameindex != -1)
                    {
                        fileName = source.Substring(filenameindex + 1);
                        fileName = fileName.Substring(0, fileName.Length - 4);
                    }
                    // Both the contact file path and the database path join the output folder,
                    // string 706, the file name and a suffix string.
                    Set(h, "strDominoContactFile", output + S(706) + fileName + S(11243));
                    database = output + S(706) + fileName + S(7884);
                    NotesDatabase template = session.GetDatabase("", S(11264) + bundle + S(11273), true);
                    NotesDatabase created = template.CreateFromTemplate("", database, true, 0);
                    created.GrantAccess(S(11282), ACLLEVEL.ACLLEVEL_READER);
                    Set(h, "dominoDatabase", created);
                    // Cleared so that no contact database from an earlier iteration carries over
                    // into this file.
                    Set(h, "dominoContactDatabase", null);
                    TreeNode tree = h.Get<PSTRepairParentFormController>("parentFormController")._PstObj.PstTree;
                    // Runs saving type 10 over the reloaded tree. The source path is passed twice
                    // and the remaining arguments are null or empty.
                    Call(h, "ReadFolderStructureAdvance", 10, tree, null, null, "", source, "", null, source);
                }

                // Logged in full so that a failing assertion can be read against the written text.
                log.WriteLine(File.ReadAllText(database));
                // One source file with one email must yield exactly one document, and its fields
                // are checked as ReadDatabase parsed them.
                NotesDocumentText memo = Assert.Single(ReadDatabase(database));
                Assert.Equal("Memo", memo.Form);
                Assert.Equal("Quarterly report", memo.Items["Subject"]);
                Assert.Contains("please find the quarterly report attached", memo.Items["BODY [text/html;charset=UTF-8]"]);
                Assert.Contains("Alice Sender", memo.Items["From"]);
                Assert.Contains("Bob Receiver", memo.Items["SendTo"]);
                Assert.Equal(new[] { "report.txt" }, memo.Attachments.Keys.ToArray());
                Assert.Equal(SampleMailboxes.AttachmentText, Encoding.ASCII.GetString(memo.Attachments["report.txt"]));
                // The folder path keeps the item-count suffix the tree shows, "(1)" for the one
                // email.
                Assert.Equal(new[] { "Top of Personal Folders\\Inbox (1)" }, memo.Folders.ToArray());
            }
        }

        /// <summary>Saving type 10 as the program runs it: ConvertToNsf on the worker thread.</summary>
        [Fact]
        public void NotesExportStopsAtTheNotesVersionCheckWithTheBlankStringResource()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan();
                h.Check("Inbox");
                h.Next();
                h.Get<ComboBox>("OutputTypeComboBox").SelectedIndex = 12;
                h.Get<TextBox>("OutputTextBox").Text = h.Output;
                // Binds ConvertToNsf to the window by name and runs it on its own thread.
                // WorkerThread is set before Start, so the window holds the same thread object the
                // test waits on.
                var thread = new Thread((ThreadStart)Delegate.CreateDelegate(typeof(ThreadStart), h.Window, "ConvertToNsf"));
                Set(h, "WorkerThread", thread);
                thread.Start();
                // Waits until the thread ends. Wait pumps messages and closes the boxes shown
                // meanwhile, and h.Messages then holds them.
                Wait(h, () => thread.IsAlive);

                // Exactly one box, with no output file, no output folder and no database object,
                // shows that ConvertToNsf stopped before creating anything.
                Assert.Single(h.Messages);
                Assert.False(File.Exists(h.Output) || Directory.Exists(h.Output));
                Assert.Null(h.Get<object>("dominoDatabase"));
            }
        }

        /// <summary>Saving type 11 below a "Root - Mailbox" folder: the online path starts after that marker.</summary>
        [Fact]
        public void OnlineExportPutsTheFoldersBelowTheMailboxRootMarkerUnderTheSourceFolder()
        {
            PstFile file = SampleMailboxes.OneEmail();
            // The mailbox's first top-level folder is renamed to the marker before the harness
            // writes the file.
            file.Root.Folders[0].Name = "Root - Mailbox";
            using (var h = new ExportHarness(file))
            {
                string mailboxes = Path.Combine(h.Root, "mailboxes");
                string[] written = ExportToLocalMailbox(h, mailboxes, "Inbox");
                string eml = Assert.Single(written, f => f.EndsWith(".eml"));
                string inbox = Path.GetDirectoryName(eml);
                Assert.Equal("Inbox (1)", Path.GetFileName(inbox));
                // The Inbox folder's parent also holds a "Root - Mailbox" directory, so Inbox
                // lands beside the marker folder rather than inside it.
                Assert.True(Directory.Exists(Path.Combine(Path.GetDirectoryName(inbox), "Root - Mailbox")));
            }
        }

        /// <summary>
        /// Saving type 11, the online mailbox (list index 11): Next runs ProcessWorker -> SignInToOffice365 -> StartWorker ->
        /// ExportToExchange with the EWS stand-in, pointed at a local mailbox folder by EWS_LOCAL_MAILBOX.
        /// </summary>
        [Fact]
        public void OnlineExportStoresMailContactAndAppointmentInTheMailbox()
        {
            using (var h = new ExportHarness(SampleMailboxes.MailContactAndAppointment()))
            {
                string mailboxes = Path.Combine(h.Root, "mailboxes");
                string[] written = ExportToLocalMailbox(h, mailboxes, "Inbox", "Contacts", "Calendar");
                foreach (string m in h.Messages) log.WriteLine("box: " + m);
                // Files land in a folder named after the sign-in address that ExportToLocalMailbox
                // types in.
                string mailbox = Path.Combine(mailboxes, "bob@example.com");
                Assert.All(written, f => Assert.StartsWith(mailbox, f));
                // One file per source item: the mail, the contact and the appointment.
                Assert.Equal(3, written.Length);
                string eml = Assert.Single(written, f => f.EndsWith(".eml"));
                Assert.EndsWith(Path.Combine("Top of Personal Folders", "Inbox (1)"), Path.GetDirectoryName(eml));
                string vcf = Assert.Single(written, f => f.EndsWith(".vcf"));
                // The contact sits directly in the mailbox's Contacts folder, without the source
                // folder path that the mail and the calendar item keep.
                Assert.Equal(Path.Combine(mailbox, "Contacts"), Path.GetDirectoryName(vcf));
                Assert.Contains("FN:Dana Contact", File.ReadAllText(vcf));
                string ics = Assert.Single(written, f => f.EndsWith(".ics"));
                Assert.EndsWith(Path.Combine("Top of Personal Folders", "Calendar (1)"), Path.GetDirectoryName(ics));
                string calendar = File.ReadAllText(ics);
                Assert.Contains("SUMMARY:Planning", calendar);
                // Only the date and the "T" separator are checked, so the time part is not pinned
                // to one value.
                Assert.Contains("DTSTART:20240603T", calendar);
                MimeMessage message = MimeMessage.Load(eml);
                Assert.Equal("Quarterly report", message.Subject);
                // Either body is accepted, with HTML preferred.
                Assert.Contains("please find the quarterly report attached", message.HtmlBody ?? message.TextBody);
                MimePart attachment = Assert.Single(message.Attachments.OfType<MimePart>());
                Assert.Equal("report.txt", attachment.FileName);
            }
        }

        /// <summary>Exports the checked folders online as bob@example.com into the local mailbox folder; the files written.</summary>
        string[] ExportToLocalMailbox(ExportHarness h, string mailboxes, params string[] folders)
        {
            // The variable is process-wide, so it is set only around the export and cleared in
            // finally, even when the export or the wait throws.
            Environment.SetEnvironmentVariable("EWS_LOCAL_MAILBOX", mailboxes);
            try
            {
                h.Scan();
                h.Check(folders);
                h.Get<TextBox>("EmailTextBox").Text = "bob@example.com";
                h.Get<TextBox>("PasswordTextBox").Text = "secret";
                // Saving type 11. The export runs ProcessWorker and then a WorkerThread, and both
                // are awaited below.
                h.Export(11);
                var worker = h.Get<BackgroundWorker>("ProcessWorker");
                // Busy while the BackgroundWorker runs or while a worker thread exists and is
                // alive. The null check covers the moment before any thread has been assigned.
                Wait(h, () => worker.IsBusy || (h.Get<Thread>("WorkerThread") != null && h.Get<Thread>("WorkerThread").IsAlive));
            }
            finally
            {
                Environment.SetEnvironmentVariable("EWS_LOCAL_MAILBOX", null);
            }

            // Every file under the folder, recursively, so callers can check both the file names
            // and the directory layout.
            string[] written = Directory.GetFiles(mailboxes, "*", SearchOption.AllDirectories);
            foreach (string f in written) log.WriteLine(f);
            return written;
        }
    }
}
