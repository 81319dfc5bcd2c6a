using System;
using System.Linq;
using System.Collections.Generic;
using Xunit;
using Xunit.Abstractions;
namespace OSTRepairWizard.Tests
{
    public class DebugParserTests
    {
        readonly ITestOutputHelper o;
        public DebugParserTests(ITestOutputHelper o) { this.o = o; }
        [Theory]
        [InlineData(false, 100)][InlineData(true, 100)][InlineData(false, 300)][InlineData(true, 300)]
        public void Dbg(bool ansi, int n)
        {
            var t = new ParserTests();
            PstFolder inbox;
            PstFile file = ParserTests.MailboxX(out inbox);
            file.Ansi = ansi;
            var m = ParserTests.MailX("Many", "body");
            for (int i = 0; i < n; i++) m.Attachments.Add(new PstAttachment("f" + i + ".txt", new byte[] { (byte)'a', (byte)i }));
            inbox.Messages.Add(m);
            var tree = t.OpenX(file);
            var items = t.ItemsX(tree, "Inbox");
            foreach (var e in items.EmailItems)
            {
                var r = new PSTRepairEmailItemsReader(ref items, e);
                var atts = r.GetAttachments();
                o.WriteLine(ansi + " " + n + " atts=" + (atts == null ? -1 : atts.Count) + " last=" + (atts == null || atts.Count == 0 ? "" : atts.Last().GetAttachmentFileName()));
            }
            t.Dispose();
        }
    }
}
