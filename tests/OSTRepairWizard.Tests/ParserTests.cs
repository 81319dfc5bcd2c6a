/*
 * Checks the mailbox file reader against files built by PstFileWriter, reading them back through
 * the objects the export uses. Each test builds a PstFile model, and Open writes it to a
 * per-instance temporary folder, scans it into a record under key "0" and reloads it through a
 * PSTRepairParentFormController. Items and Emails then wrap one folder node's contents in item
 * readers whose values are compared with the model. The cases cover message fields, contacts,
 * appointments, tasks, both layouts with each block encoding, hundreds of attachments, a 4 MB
 * boundary, lost and damaged messages, CSV saving and an RTF pass. Dispose closes the controller's
 * file handles before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using OSTRepairWizard.RawReader;
using Xunit;

namespace OSTRepairWizard.Tests
{
    /// <summary>
    /// The parser read as the export reads it: the scan of MainWindow.FillTree (file mode), then
    /// ConvertPstMails' reload through PSTRepairParentFormController, then per folder node
    /// PSTRepairMessageItems and the item readers, as MainWindow.FolderExport and _PSTNodeClickDisplay do.
    /// </summary>
    public class ParserTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder and written files
        /// never clash.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ostrepair-parser-" + Guid.NewGuid().ToString("N"));
        readonly MainWindow window;
        /// <summary>
        /// Set by Open and read by Items and Dispose.
        /// </summary>
        PSTRepairParentFormController controller;

        public ParserTests()
        {
            Directory.CreateDirectory(dir);
            window = new MainWindow();
            // blStopButton is static, so a value left by another test would carry over; each test
            // starts with it false.
            MainWindow.blStopButton = false;
        }

        public void Dispose()
        {
            // Handles are closed first so that the folder delete can remove the written file. The
            // delete swallows its errors, so cleanup never fails a test.
            if (controller != null) controller._CloseFileHandles();
            window.Dispose();
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>Writes the mailbox, scans it as FillTree does and reloads it as ConvertPstMails does.</summary>
        PSTRepairCustomTreeNode Open(PstFile mailbox)
        {
            string path = Path.Combine(dir, "mailbox.pst");
            PstFileWriter.Write(path, mailbox);
            // Resets the record store before the reader is saved under "0" below.
            GUI.StorageFile.InitializeStore();
            var node = new PSTRepairFileStructure(PSTRepairOutlookFileTypes.PST);
            // This stream serves only the scan and closes at the end of the block. The reload
            // below opens the file again from node.location.
            using (FileStream file = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                PSTRepairFileReader objPstReader = new PSTRepairFileReader(file);
                node.reader = objPstReader;
                PSTRepairReader objPstRepairReader = new PSTRepairReader(objPstReader);
                PSTRepairTreeBuilder objTreeBuilder = new PSTRepairTreeBuilder(ref objPstRepairReader);
                // The tree is built before SaveRecord, so the stored reader carries it.
                objPstRepairReader.PstTree = objTreeBuilder.BuildTree();
                GUI.StorageFile.SaveRecord(ref objPstRepairReader, "0");
                node.pstFile = new PSTRepairFiles(PSTRepairOutlookFileTypes.PST);
                node.pstFile.pstObj = objPstRepairReader;
                // The key matches the one saved above and the one passed to _GetPSTItemsFromFile
                // below.
                node.RecordKey = "0";
                node.location = path;
                node.pstFile.fileType = PSTRepairOutlookFileTypes.PST;
            }
            controller = new PSTRepairParentFormController();
            controller._FilesList = new List<PSTRepairFileStructure> { node };
            // Returns the reloaded folder tree. The moved-file test shows null when the file
            // cannot be opened again.
            return controller._GetPSTItemsFromFile("0");
        }

        static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode c in All(n.Nodes)) yield return c;
            }
        }

        /// <summary>The folder's items as MainWindow.FolderExport reads them for the node whose text starts with name.</summary>
        PSTRepairMessageItems Items(PSTRepairCustomTreeNode tree, string name)
        {
            // StartsWith lets "Inbox" match the node text "Inbox (1)", which carries the item
            // count. First throws when no node matches.
            var node = (PSTRepairCustomTreeNode)All(tree.Nodes).First(n => n.Text.StartsWith(name));
            // _PstObj is the reader the reload in Open left on the controller.
            return new PSTRepairMessageItems(ref controller._PstObj, node.treeItem);
        }

        List<PSTRepairEmailItemsReader> Emails(PSTRepairMessageItems items)
        {
            // Every item must be classed as Email before it is wrapped, so a folder holding
            // another item type fails here.
            Assert.All(items.EmailItems, e => Assert.Equal(PSTRepairItemType.Email, items.GetPSTObjectType(e)));
            return items.EmailItems.Select(e => new PSTRepairEmailItemsReader(ref items, e)).ToList();
        }

        static PstMessage Mail(string subject, string body, params PstAttachment[] attachments)
        {
            // The HTML body wraps the plain body in a paragraph, and one To recipient is added, so
            // every body and address assertion has a known value.
            var m = new PstMessage
            {
                Subject = subject,
                SenderName = "Alice Sender",
                SenderEmail = "alice@example.com",
                Body = body,
                HtmlBody = "<html><body><p>" + body + "</p></body></html>",
            };
            m.Recipients.Add(new PstRecipient("Bob Receiver", "bob@example.com", PstRecipient.To));
            m.Attachments.AddRange(attachments);
            return m;
        }

        static PstFile Mailbox(out PstFolder inbox)
        {
            // Builds a root holding "Top of Personal Folders", which holds an IPF.Note "Inbox".
            // Callers add messages to it and may change its class.
            var file = new PstFile { DisplayName = SampleMailboxes.StoreName };
            PstFolder top = file.Root.Add(new PstFolder("Top of Personal Folders"));
            inbox = top.Add(new PstFolder("Inbox", "IPF.Note"));
            return file;
        }

        [Fact]
        public void EmailFieldsBodiesAndAttachmentAreRead()
        {
            PstFile file = SampleMailboxes.OneEmail();
            PstMessage mail = file.Root.Folders[0].Folders[0].Messages[0];
            mail.Recipients.Add(new PstRecipient("Dan Hidden", "dan@example.com", PstRecipient.Bcc));
            mail.Subject = "\u0001\u0005RE: Quarterly report";              // a reply, marked as Outlook marks its prefix: the topic has none
            mail.Properties.Add(PstProp.Str(0x0070, "Quarterly report"));   // PidTagConversationTopic
            PSTRepairCustomTreeNode tree = Open(file);

            PSTRepairEmailItemsReader r = Assert.Single(Emails(Items(tree, "Inbox")));
            // The two leading control characters are gone from the subject that is read back.
            Assert.Equal("RE: Quarterly report", r.GetEmailSubject());
            // Name and address are joined by two spaces before the angle bracket.
            Assert.Equal("Alice Sender  <alice@example.com>", r.GetFrom());
            Assert.Equal("Bob Receiver  <bob@example.com>", r.GetTo());
            Assert.Equal("Carol Copy", r.GetCC());
            Assert.Equal("Dan Hidden", r.GetBCC());
            // Both sides go through DateTime.ToString, so the format follows the current culture
            // equally on each.
            Assert.Equal(mail.SentTime.ToString(), r.GetSentTime());
            Assert.Equal(mail.Body, r.GetTextBody());
            Assert.Equal(mail.HtmlBody, r.GetHTMLBody());
            PSTRepairEmailAttachments a = Assert.Single(r.GetAttachments());
            Assert.Equal("report.txt", a.GetAttachmentFileName());
            Assert.Equal(SampleMailboxes.AttachmentText, Encoding.ASCII.GetString(a.GetAttachmentData()));
        }

        [Fact]
        public void FileThatCannotBeOpenedAgainGivesNoTree()
        {
            Open(SampleMailboxes.OneEmail());
            // a second scanned file, moved away before the export opens it again
            controller._FilesList.Add(new PSTRepairFileStructure(PSTRepairOutlookFileTypes.PST) { location = Path.Combine(dir, "moved.pst") });

            // Key "1" names the added entry, whose file does not exist. The reload yields no tree
            // and leaves no reader on the controller.
            Assert.Null(controller._GetPSTItemsFromFile("1"));
            Assert.Null(controller._PstObj);
        }

        [Fact]
        public void EachMessageOfAFolderGetsItsOwnBodyAndAttachments()
        {
            PstFolder inbox;
            PstFile file = Mailbox(out inbox);
            file.ReuseSubnodeIds = true;    // values outside the tables sit under the same subnode ids in each message
            for (int i = 0; i < 4; i++)     // these put index pages among the blocks of the others
                inbox.Messages.Add(new PstMessage { Subject = "Short " + i, Body = "short" });
            // Bodies are 3700 repeated 'a', 'b' or 'c', and attachments are 4000, 4100 and 4200
            // bytes filled by k*7+i, so a body or attachment read from the wrong message would not
            // match.
            for (int i = 0; i < 3; i++)
                inbox.Messages.Add(Mail("Mail " + i, new string((char)('a' + i), 3700),
                    new PstAttachment("file" + i + ".bin", Enumerable.Range(0, 4000 + 100 * i).Select(k => (byte)(k * 7 + i)).ToArray())));
            PSTRepairCustomTreeNode tree = Open(file);

            List<PSTRepairEmailItemsReader> mails = Emails(Items(tree, "Inbox"));
            Assert.Equal(7, mails.Count);
            for (int i = 0; i < 3; i++)
            {
                // Each message is found by subject, since the reader's order is not relied on. The
                // model index is i + 4 because the four short messages come first.
                PSTRepairEmailItemsReader r = mails.Single(x => x.GetEmailSubject() == "Mail " + i);
                PstMessage m = inbox.Messages[i + 4];
                Assert.Equal(m.Body, r.GetTextBody());
                Assert.Equal(m.HtmlBody, r.GetHTMLBody());
                PSTRepairEmailAttachments a = Assert.Single(r.GetAttachments());
                Assert.Equal("file" + i + ".bin", a.GetAttachmentFileName());
                Assert.Equal(m.Attachments[0].Data, a.GetAttachmentData());
            }
        }

        [Fact]
        public void RtfBodyHtmlPassOfAHyperlinkWithoutItsClosingQuoteMasksItToTheEnd()
        {
            // The HTML pass of an RTF body (RTFConversion.HTMLManipulator), on a buffer that ends
            // inside a hyperlink field's quoted target.
            char[] rtf = "see HYPERLINK \"http://example.com".ToCharArray();
            Exception e = Record.Exception(() => new RTFConversion.HTMLManipulator(rtf)._ReturnHTML());
            // The blank hidden strings make the result's final replace throw ArgumentException;
            // the pass itself must not run past the buffer.
            Assert.IsNotType<IndexOutOfRangeException>(e);
            // The input is 33 characters, so the expected buffer keeps "see " followed by 29 '~'.
            // The pass writes into the very array it was given.
            Assert.Equal("see " + new string('~', rtf.Length - 4), new string(rtf));
        }

        /// <summary>One item of the given class, alone in a folder of the given container class.</summary>
        PSTRepairEmailStructure OneItem(string containerClass, string messageClass, PSTRepairItemType type, params PstProp[] props)
        {
            PstFolder folder;
            PstFile file = Mailbox(out folder);
            folder.ContainerClass = containerClass;
            var item = new PstMessage { MessageClass = messageClass, Subject = "Item" };
            item.Properties.AddRange(props);
            folder.Messages.Add(item);
            PSTRepairMessageItems items = Items(Open(file), "Inbox");
            // The folder must hold exactly one item, and it must be classed as the given type.
            PSTRepairEmailStructure e = Assert.Single(items.EmailItems);
            Assert.Equal(type, items.GetPSTObjectType(e));
            return e;
        }

        [Fact]
        public void ContactFieldsAreRead()
        {
            var c = new PSTRepairContactReader(OneItem("IPF.Contact", "IPM.Contact", PSTRepairItemType.Contact,
                PstProp.Str(0x3001, "Erin Example"), PstProp.Str(0x3A06, "Erin"), PstProp.Str(0x3A11, "Example"),
                PstProp.Str(0x804B, "erin@example.com"), PstProp.Str(0x3A16, "Example Ltd"), PstProp.Str(0x3A17, "Engineer"),
                PstProp.Str(0x3A08, "+1 555 0100"), PstProp.Str(0x3A1C, "+1 555 0199"), PstProp.Str(0x3A59, "Springfield"),
                PstProp.Str(0x801B, "1 Main St, Springfield")));
            Assert.Equal("Erin Example", c.FullName);
            Assert.Equal("Erin", c.FirstName);
            Assert.Equal("Example", c.LastName);
            Assert.Equal("erin@example.com", c.Email1Address);
            Assert.Equal("Example Ltd", c.CompanyName);
            Assert.Equal("Engineer", c.JobTitle);
            Assert.Equal("+1 555 0100", c.BusinessTelephoneNumber);
            Assert.Equal("+1 555 0199", c.MobileTelephoneNumber);
            Assert.Equal("Springfield", c.HomeAddressCity);
            Assert.Equal("1 Main St, Springfield", c.BusinessAddress);
        }

        /// <summary>The table items saved as CSV through the save dialog (file name typed, Save pressed): a 2-byte value too.</summary>
        [Fact]
        public void TableItemsWithShortDataAreSavedAsCsv()
        {
            // One table entry, identifier 0x3A40 with data type 2 and the two data bytes 7 and 1.
            var table = new SortedDictionary<int, _BC_LeafTableEntries> { { 0x3A40, new _BC_LeafTableEntries { itemIdentifier = 0x3A40, itemDataType = 2, tableData = new byte[] { 7, 1 } } } };
            string csv = Path.Combine(dir, "items.csv");
            ExportHarness.OpenDialogsIn(dir);
            // The save dialog is modal, so a Windows Forms timer fills it in from within the
            // dialog's message loop. Each tick looks for a visible form, other than the window,
            // that has an accept button, types the path into its TabIndex 1 combo box and presses
            // the button.
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != window && f.Visible && f.AcceptButton != null);
                // Ticks that fire before the dialog appears do nothing.
                if (form == null) return;
                form.Controls.OfType<ComboBox>().Single(c => c.TabIndex == 1).Text = csv;
                ((Button)form.AcceptButton).PerformClick();
            };
            timer.Start();
            PSTRepairSaveByteArrayToFile.Save7CItemsList(table);
            // The row holds "False", the type 2, "0", then 14912 for 0x3A40 and 263 for the bytes
            // 7 and 1 read little-endian (7 + 1 * 256), joined by Constants.del.
            Assert.Equal("False" + Constants.del + "2" + Constants.del + "0" + Constants.del + "14912" + Constants.del + "263", File.ReadAllText(csv).Trim());
            // Deleted so that the file checked next comes only from SaveBCItemsList, which the
            // same running timer answers with the same path.
            File.Delete(csv);
            PSTRepairSaveByteArrayToFile.SaveBCItemsList(new PSTRepairEmailStructure { bcTableItems = table });
            timer.Dispose();
            Assert.EndsWith(Constants.del + "263", File.ReadAllText(csv).Trim());
        }

        [Fact]
        public void ContactWithABusinessAddressButNoFirstEmailCandidateKeepsEachFieldApart()
        {
            var c = new PSTRepairContactReader(OneItem("IPF.Contact", "IPM.Contact", PSTRepairItemType.Contact,
                PstProp.Str(0x3001, "Finn Field"), PstProp.Str(0x8045, "2 Mill Road"), PstProp.Str(0x8046, "Riverton"),
                PstProp.Str(0x8048, "RV1 2AB"), PstProp.Str(0x8016, "Field, Finn"), PstProp.Str(0x8038, "FieldFinn"),
                PstProp.Str(0x8080, "Finn Field"), PstProp.Str(0x8083, "finn@example.com"),
                PstProp.Str(0x802B, "http://example.com/finn")));
            // Street, city and postal code each land in their own business address property, and
            // the one email value lands in Email1Address only.
            Assert.Equal("2 Mill Road", c.BusinessAddressStreet);
            Assert.Equal("Riverton", c.BusinessAddressCity);
            Assert.Equal("RV1 2AB", c.BusinessAddressPostalCode);
            Assert.Equal("finn@example.com", c.Email1Address);
            Assert.True(string.IsNullOrEmpty(c.Email2Address));
            Assert.Equal("Finn Field", c.DisplayAs);
            Assert.True(string.IsNullOrEmpty(c.UserCertificate));
            Assert.Equal("http://example.com/finn", c.WebPage);
        }

        [Fact]
        public void AppointmentFieldsAreRead()
        {
            // Times are given in UTC and compared after ToLocalTime, so the expectations hold in
            // any time zone.
            DateTime start = new DateTime(2024, 6, 1, 9, 0, 0, DateTimeKind.Utc), end = start.AddHours(2);
            var a = new PSTRepairAppointmentReader(OneItem("IPF.Appointment", "IPM.Appointment", PSTRepairItemType.Appointment,
                PstProp.Str(0x0070, "Planning"), PstProp.Time(0x0060, start), PstProp.Time(0x0061, end),
                PstProp.Str(0x8023, "Room 4"), PstProp.Str(0x1000, "Agenda"), PstProp.Int(0x8053, 15)));
            Assert.Equal("Planning", a.GetAppointmentSubject);
            Assert.Equal(start.ToLocalTime().ToString(), a.GetAppointmentStartDate);
            Assert.Equal(end.ToLocalTime().ToString(), a.GetAppointmentEndDate);
            Assert.Equal("Room 4", a.GetAppointmentLocation);
            Assert.Equal("Agenda", a.GetAppointmentNotes);
            Assert.Equal("15 Min", a.GetReminderValueGUI);   // the first reminder identifier is absent
        }

        [Fact]
        public void TaskFieldsAreRead()
        {
            DateTime start = new DateTime(2024, 7, 1, 14, 5, 0, DateTimeKind.Utc), due = start.AddDays(3);
            var t = new PSTRepairTaskReader(OneItem("IPF.Task", "IPM.Task", PSTRepairItemType.Task,
                PstProp.Str(0x0037, "Write report"), PstProp.Time(0x801E, start), PstProp.Time(0x801D, due),
                PstProp.Time(0x801C, due), PstProp.Time(0x8054, start),
                PstProp.Int(0x8012, 1), new PstProp(0x8018, PstProp.PtDouble, BitConverter.GetBytes(0.5))));
            Assert.Equal("Write report", t.TaskSubject);
            Assert.Equal(start.ToLocalTime().ToString(), t.TaskStartDate);
            Assert.Equal(due.ToLocalTime().ToString(), t.TaskDueDate);
            // The completed date is compared only as a short date, and the reminder only as a
            // short time.
            Assert.Equal(due.ToLocalTime().ToShortDateString(), t.TaskCompletedDate);
            Assert.Equal(start.ToLocalTime().ToShortTimeString(), t.TaskReminderTime);
            // The status value 1 is shown as "In Progress".
            Assert.Equal("In Progress", t.TaskStatusGUI);
            // The percentage is written as an 8-byte double through BitConverter and read back as
            // 0.5.
            Assert.Equal(0.5, t.TaskPercentageCompleteSaving);
        }

        [Theory]
        [InlineData(false, PstFile.CryptNone)]
        [InlineData(false, PstFile.CryptPermute)]
        [InlineData(false, PstFile.CryptCyclic)]
        [InlineData(true, PstFile.CryptNone)]
        [InlineData(true, PstFile.CryptPermute)]
        [InlineData(true, PstFile.CryptCyclic)]
        public void EveryLayoutAndBlockEncodingReadsBack(bool ansi, byte cryptMethod)
        {
            // Six cases: each of the two layouts with CryptNone, CryptPermute and CryptCyclic
            // encoding.
            PstFolder inbox;
            PstFile file = Mailbox(out inbox);
            file.Ansi = ansi;
            file.CryptMethod = cryptMethod;
            // 8200 bytes that vary with position, so a misplaced or wrongly decoded byte changes
            // the comparison.
            byte[] data = Enumerable.Range(0, 8200).Select(k => (byte)(k * 13 + 5)).ToArray();
            string body = "Body text, café. " + new string('x', 4000);   // outside the heap in both layouts
            PstMessage mail = Mail("Encoded", body, new PstAttachment("data.bin", data));
            if (ansi)   // ANSI text in the system code page, the one the reader decodes it by
                mail.Properties.Add(new PstProp(0x1000, PstProp.PtString8, Encoding.Default.GetBytes(body)));
            inbox.Messages.Add(mail);
            PSTRepairCustomTreeNode tree = Open(file);

            // PstType is static and set by the file just opened: ANSI reads as ThirtyTwo, Unicode
            // as SixtyFour.
            Assert.Equal(ansi ? PSTRepairType.ThirtyTwo : PSTRepairType.SixtyFour, PSTRepairReader.PstType);
            PSTRepairEmailItemsReader r = Assert.Single(Emails(Items(tree, "Inbox")));
            Assert.Equal("Encoded", r.GetEmailSubject());
            Assert.Equal(inbox.Messages[0].Body, r.GetTextBody());
            Assert.Equal(inbox.Messages[0].HtmlBody, r.GetHTMLBody());
            PSTRepairEmailAttachments a = Assert.Single(r.GetAttachments());
            Assert.Equal("data.bin", a.GetAttachmentFileName());
            Assert.Equal(data, a.GetAttachmentData());
        }

        [Fact]
        public void AnsiMessageWithMoreThan255SubnodesKeepsAllAttachments()
        {
            PstFolder inbox;
            PstFile file = Mailbox(out inbox);
            file.Ansi = true;
            PstMessage mail = Mail("Many", "body");
            // 300 attachments. (byte)i wraps once i passes 255, so the contents repeat while the
            // names stay unique.
            for (int i = 0; i < 300; i++)
                mail.Attachments.Add(new PstAttachment("f" + i + ".txt", new[] { (byte)'a', (byte)i }));
            inbox.Messages.Add(mail);
            PSTRepairCustomTreeNode tree = Open(file);

            List<PSTRepairEmailAttachments> attachments = Assert.Single(Emails(Items(tree, "Inbox"))).GetAttachments();
            Assert.Equal(300, attachments.Count);
            // The last attachment keeps both its position and its name.
            Assert.Equal("f299.txt", attachments[299].GetAttachmentFileName());
        }

        [Fact]
        public void MessageStartingOnTheScanWindowBoundaryIsRead()
        {
            PstFolder inbox;
            PstFile file = Mailbox(out inbox);
            inbox.Messages.Add(Mail("Filler", "filler", new PstAttachment("big.bin", new byte[4031272])));
            inbox.Messages.Add(Mail("Boundary", "after the window boundary"));
            // the filler's size puts the second message's property block at the 4 MB window start;
            // cyclic-encoded tables are checked from the window
            Assert.Equal(0xBC, PstFileWriter.Build(file)[0x400003]);
            // Set after the layout check, so the file that Open writes below is cyclic-encoded.
            file.CryptMethod = PstFile.CryptCyclic;
            PSTRepairCustomTreeNode tree = Open(file);

            List<PSTRepairEmailItemsReader> mails = Emails(Items(tree, "Inbox"));
            Assert.Equal("after the window boundary", mails.Single(m => m.GetEmailSubject() == "Boundary").GetTextBody());
        }

        [Fact]
        public void LostMessageIsShownUnderTheLostEmailNode()
        {
            PstFolder inbox;
            PstFile file = Mailbox(out inbox);
            inbox.Messages.Add(Mail("Linked", "still in its folder"));
            PstMessage lost = Mail("Lost one", "found again");
            // An unlinked message is written without a link from its folder.
            lost.Unlinked = true;
            inbox.Messages.Add(lost);
            PSTRepairCustomTreeNode tree = Open(file);

            // The inbox lists only the linked message. The unlinked one appears under a separate
            // "Lost Email (1)" node, found by the same prefix match.
            Assert.Equal("Linked", Assert.Single(Emails(Items(tree, "Inbox"))).GetEmailSubject());
            PSTRepairEmailItemsReader r = Assert.Single(Emails(Items(tree, "Lost Email (1)")));
            Assert.Equal("Lost one", r.GetEmailSubject());
            Assert.Equal("found again", r.GetTextBody());
        }

        [Fact]
        public void DamagedMessageIsSkippedAndTheRestRead()
        {
            PstFolder inbox;
            PstFile file = Mailbox(out inbox);
            inbox.Messages.Add(Mail("First", "one"));
            PstMessage damaged = Mail("Broken", "two");
            damaged.Damaged = true;
            inbox.Messages.Add(damaged);
            inbox.Messages.Add(Mail("Third", "three", new PstAttachment("a.txt", Encoding.ASCII.GetBytes(SampleMailboxes.AttachmentText))));
            PSTRepairCustomTreeNode tree = Open(file);

            List<PSTRepairEmailItemsReader> mails = Emails(Items(tree, "Inbox"));
            // Sorted before comparing, since the reader's order is not relied on. "Broken" is
            // skipped, and both messages around it remain.
            Assert.Equal(new[] { "First", "Third" }, mails.Select(m => m.GetEmailSubject()).OrderBy(x => x).ToArray());
            PSTRepairEmailItemsReader third = mails.Single(m => m.GetEmailSubject() == "Third");
            Assert.Equal("three", third.GetTextBody());
            // The message after the damaged one still yields its full body and attachment.
            Assert.Equal(SampleMailboxes.AttachmentText, Encoding.ASCII.GetString(Assert.Single(third.GetAttachments()).GetAttachmentData()));
        }
    }
}
