// Stand-in for SautinSoft.UseOffice, which converts documents by driving Microsoft Word (a host program
// that isn't here). InitWord reports Word present; ConvertFile writes the document from the HTML's
// text: DOCX through DocumentFormat.OpenXml, RTF as plain RTF.
using System.IO;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace SautinSoft
{
    public class UseOffice
    {
        public enum eDirection
        {
            HTML_to_DOCX,
            HTML_to_RTF
        }

        public string Serial { get; set; }

        /// <summary>Starts Word: 0 when Word is present (always here).</summary>
        public int InitWord()
        {
            return 0;
        }

        public int CloseWord()
        {
            return 0;
        }

        /// <summary>Converts the HTML file to the output file; 0 on success, 1 when the source can't be read.</summary>
        public int ConvertFile(string inputFile, string outputFile, eDirection direction)
        {
            if (!File.Exists(inputFile))
                return 1;
            string[] lines = HtmlText.ToText(File.ReadAllText(inputFile)).Split('\n');
            if (direction == eDirection.HTML_to_DOCX)
            {
                using (WordprocessingDocument document = WordprocessingDocument.Create(outputFile, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    Body body = new Body();
                    foreach (string line in lines)
                        body.AppendChild(new Paragraph(new Run(new Text(line) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
                    document.AddMainDocumentPart().Document = new Document(body);
                }
            }
            else
            {
                StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs20" + "\n");
                foreach (string line in lines)
                {
                    foreach (char c in line)
                    {
                        if (c == '\\' || c == '{' || c == '}')
                            rtf.Append('\\').Append(c);
                        else if (c > 127)
                            rtf.Append(@"\u").Append((int)(short)c).Append('?');
                        else
                            rtf.Append(c);
                    }
                    rtf.Append("\\par\n");
                }
                rtf.Append('}');
                File.WriteAllText(outputFile, rtf.ToString(), Encoding.ASCII);
            }
            return 0;
        }
    }
}
