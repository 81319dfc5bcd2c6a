/*
 * Runs the sample mailbox through ExportHarness to the document output types and opens each
 * written file with a reader for its format: iTextSharp for PDF, the OpenXML SDK for DOCX, plain
 * text for RTF, and SharpZipLib's gzip and tar streams for the archive. Each test scans with
 * windowsPath set, checks the folders it wants, exports by output-type index, and gets the written
 * files from Written. The two archive tests depend on the static Chilkat.Tar.UnlockedForTests
 * flag. The one that sets it clears it in finally, and the assembly-wide serial run keeps the
 * locked test from ever seeing it set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using iTextSharp.text.pdf;
using Xunit;
using Xunit.Abstractions;

namespace OSTRepairWizard.Tests
{
    /// <summary>Output types PDF (4), DOCX (9), RTF (10) and EML with calendars as VCS packed as tar.gz (13).</summary>
    public class DocumentExportTests
    {
        readonly ITestOutputHelper log;

        public DocumentExportTests(ITestOutputHelper log)
        {
            this.log = log;
        }

        /// <summary>
        /// Returns every file under the harness's output folder, searching subfolders, or none when
        /// no export made the folder. It logs the paths and the collected box texts first, so a
        /// failing assertion can be read from the test output.
        /// </summary>
        string[] Written(ExportHarness h)
        {
            string[] files = Directory.Exists(h.Output) ? Directory.GetFiles(h.Output, "*", SearchOption.AllDirectories) : new string[0];
            foreach (string f in files) log.WriteLine(f);
            foreach (string m in h.Messages) log.WriteLine("box: " + m);
            return files;
        }

        /// <summary>The text shown by the page's text operators (the port has no text extractor).</summary>
        static string PdfText(PdfReader reader)
        {
            var text = new StringBuilder();
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                // Each page's content stream is decoded as Windows-1252, one char per byte, so the
                // regex can scan its operators.
                string content = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(page));
                // Matches a literal string followed by Tj and allows escaped characters such as \)
                // inside it. It then drops each escaping backslash, so (a\)b) Tj yields a)b.
                // Strings drawn with TJ arrays or hex strings are not gathered.
                foreach (Match m in Regex.Matches(content, @"\(((?:\\.|[^\\)])*)\)\s*Tj"))
                    text.Append(Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1")).Append('\n');
            }
            return text.ToString();
        }

        static List<string> EmbeddedFileNames(PdfReader reader)
        {
            var names = new List<string>();
            // Follows the catalog's /Names to its /EmbeddedFiles name tree; if either is absent,
            // ?. gives null and the list stays empty.
            PdfDictionary tree = reader.Catalog.GetAsDict(PdfName.Names)?.GetAsDict(PdfName.Embeddedfiles);
            PdfArray pairs = tree?.GetAsArray(PdfName.Names);
            // The root Names array alternates name and file specification, so i steps by two: for
            // [n0, s0, n1, s1] it reads s0 then s1, taking each spec's /F string. Only this root
            // array is read, so entries under Kids are not visited.
            for (int i = 0; pairs != null && i < pairs.Size; i += 2)
                names.Add(((PdfDictionary)PdfReader.GetPdfObject(pairs[i + 1])).GetAsString(PdfName.F).ToUnicodeString());
            return names;
        }

        /// <summary>
        /// Type 4: checks the header line, the body and the word Confidential in the page text, and
        /// exactly one embedded file.
        /// </summary>
        [Fact]
        public void PdfExportWritesTheMailTextWithTheAttachmentEmbeddedAndTheTrialMark()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan(windowsPath: true);
                h.Check("Inbox");
                h.Export(4);
                string pdf = Assert.Single(Written(h), f => f.EndsWith(".pdf"));
                var reader = new PdfReader(pdf);
                string text = PdfText(reader);
                log.WriteLine(text);
                Assert.Contains("Subject:Quarterly report", text);
                Assert.Contains("please find the quarterly report attached.", text);
                Assert.Contains("Confidential", text);
                // EndsWith allows anything stored before the attachment's name.
                Assert.EndsWith("report.txt", Assert.Single(EmbeddedFileNames(reader)));
                reader.Close();
            }
        }

        /// <summary>
        /// Type 9: the paragraphs' texts are joined with newlines, so a phrase is found only when
        /// it lies within one paragraph.
        /// </summary>
        [Fact]
        public void DocxExportWritesTheMailTextAndSavesTheAttachment()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan(windowsPath: true);
                h.Check("Inbox");
                h.Export(9);
                string[] files = Written(h);
                string docx = Assert.Single(files, f => f.EndsWith(".docx"));
                string text;
                using (WordprocessingDocument document = WordprocessingDocument.Open(docx, false))
                    text = string.Join("\n", document.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Select(p => p.InnerText));
                log.WriteLine(text);
                Assert.Contains("Subject:Quarterly report", text);
                // The comma after the name is part of the expected attachments line.
                Assert.Contains("Attachments_Name:report.txt,", text);
                Assert.Contains("please find the quarterly report attached.", text);
                // Besides the document, the attachment is saved as its own file with the sample's
                // exact text.
                string attachment = Assert.Single(files, f => f.EndsWith("report.txt"));
                Assert.Equal(SampleMailboxes.AttachmentText, File.ReadAllText(attachment));
            }
        }

        /// <summary>
        /// Type 10 is checked as raw file text. The phrases hold no backslash, brace or non-ASCII
        /// character, the characters RTF escapes, so they appear in the file as written.
        /// </summary>
        [Fact]
        public void RtfExportWritesTheMailText()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan(windowsPath: true);
                h.Check("Inbox");
                h.Export(10);
                string rtf = Assert.Single(Written(h), f => f.EndsWith(".rtf"));
                string text = File.ReadAllText(rtf);
                log.WriteLine(text);
                Assert.StartsWith(@"{\rtf1", text);
                Assert.Contains("Subject:Quarterly report", text);
                Assert.Contains("please find the quarterly report attached.", text);
            }
        }

        /// <summary>
        /// A 300-character subject is too long for a file name, so the export falls back to a
        /// numbered name and the first mail becomes 1.rtf.
        /// </summary>
        [Fact]
        public void RtfExportOfASubjectTooLongForAFileNameWritesTheNumberedRtfFile()
        {
            PstFile mailbox = SampleMailboxes.OneEmail();
            mailbox.Root.Folders[0].Folders[0].Messages[0].Subject = new string('x', 300);
            using (var h = new ExportHarness(mailbox))
            {
                h.Scan(windowsPath: true);
                h.Check("Inbox");
                h.Export(10);
                // Every file except the saved attachment counts, and there must be exactly one.
                string rtf = Assert.Single(Written(h), f => !f.EndsWith("report.txt"));
                Assert.Equal("1.rtf", Path.GetFileName(rtf));
                Assert.StartsWith(@"{\rtf1", File.ReadAllText(rtf));
            }
        }

        [Fact]
        public void ArchiveExportPacksTheEmlFilesAsTarGzWithTheCalendarAsVcs()
        {
            // Unlocks the archive component for this test only; finally locks it again even when
            // an assertion fails.
            Chilkat.Tar.UnlockedForTests = true;
            try
            {
                PstFile mailbox = SampleMailboxes.OneEmail();
                var meeting = new PstMessage { MessageClass = "IPM.Appointment", Subject = "Budget meeting" };
                meeting.Properties.Add(PstProp.Str(0x0070, "Budget meeting"));
                meeting.Properties.Add(PstProp.Time(0x0060, new DateTime(2024, 6, 3, 9, 0, 0, DateTimeKind.Utc)));
                meeting.Properties.Add(PstProp.Time(0x0061, new DateTime(2024, 6, 3, 10, 0, 0, DateTimeKind.Utc)));
                mailbox.Root.Folders[0].Add(new PstFolder("Calendar", "IPF.Appointment")).Messages.Add(meeting);
                using (var h = new ExportHarness(mailbox))
                {
                    h.Scan(windowsPath: true);
                    h.Check("Inbox", "Calendar");
                    h.Export(13);
                    string[] files = Written(h);
                    string archive = Assert.Single(files, f => f.EndsWith(".tar.gz"));
                    // the calendar goes to the "_vcs" folder beside the archive
                    string vcs = Assert.Single(files, f => f.EndsWith("Vcalendar.vcs"));
                    Assert.EndsWith("mailbox.ost_vcs", Path.GetDirectoryName(vcs));
                    Assert.Contains("SUMMARY:Budget meeting", File.ReadAllText(vcs));
                    var entries = new List<string>();
                    string eml = null;
                    // Reads gzip wrapping tar, with entry names decoded as UTF-8. It records every
                    // entry name and keeps the text of an .eml entry.
                    using (Stream file = File.OpenRead(archive))
                    using (var tar = new TarInputStream(new GZipInputStream(file), Encoding.UTF8))
                    {
                        for (TarEntry entry = tar.GetNextEntry(); entry != null; entry = tar.GetNextEntry())
                        {
                            entries.Add(entry.Name);
                            if (entry.Name.EndsWith(".eml"))
                            {
                                var data = new MemoryStream();
                                // CopyEntryContents copies only the current entry, so it must run
                                // before the next GetNextEntry.
                                tar.CopyEntryContents(data);
                                eml = Encoding.UTF8.GetString(data.ToArray());
                            }
                        }
                    }
                    foreach (string e in entries) log.WriteLine(e);
                    // The tar holds a directory entry for the mailbox, then the folder path, and
                    // the mail named subject_date with the date day first, the order file-name
                    // format 0 uses.
                    Assert.Contains("mailbox.ost/", entries);
                    Assert.Contains("mailbox.ost/Top of Personal Folders/Inbox (1)/Quarterly report_6-5-2024.eml", entries);
                    Assert.Contains("Subject: Quarterly report", eml);
                }
            }
            finally
            {
                Chilkat.Tar.UnlockedForTests = false;
            }
        }

        /// <summary>
        /// While the component is locked no archive is made. The mail stays a plain .eml under the
        /// mailbox, top-folder and Inbox directories, and it is the only file because only Inbox is
        /// checked.
        /// </summary>
        [Fact]
        public void ArchiveExportWithTheComponentLockedLeavesTheEmlFilesUnpacked()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan(windowsPath: true);
                h.Check("Inbox");
                h.Export(13);
                string[] files = Written(h);
                Assert.DoesNotContain(files, f => f.EndsWith(".tar.gz"));
                Assert.EndsWith(Path.Combine("mailbox.ost", "Top of Personal Folders", "Inbox (1)", "Quarterly report_6-5-2024.eml"), Assert.Single(files));
            }
        }
    }
}
