// Stand-in for NReco.PdfGenerator.HtmlToPdfConverter (which runs a bundled browser engine): renders the
// HTML file to PDF through iTextSharp's HTML worker (iTextSharp.LGPLv2.Core). Nothing is loaded from
// the network: images are taken only from local files; should the HTML not parse, its text is written.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace NReco.PdfGenerator
{
    public class HtmlToPdfConverter
    {
        /// <summary>Writes the PDF of the HTML file (after the cover page's HTML, when one is given).</summary>
        public void GeneratePdfFromFile(string htmlFilePath, string coverHtml, string outputPdfFile)
        {
            string html = File.ReadAllText(htmlFilePath);
            string baseFolder = Path.GetDirectoryName(Path.GetFullPath(htmlFilePath.Replace('\\', Path.DirectorySeparatorChar)));
            using (FileStream output = new FileStream(outputPdfFile, FileMode.Create))
            {
                Document document = new Document(PageSize.A4, 36, 36, 36, 36);
                PdfWriter.GetInstance(document, output);
                document.Open();
                if (coverHtml != null)
                {
                    AddHtml(document, coverHtml, baseFolder);
                    document.NewPage();
                }
                AddHtml(document, html, baseFolder);
                document.Close();
            }
        }

        private static void AddHtml(Document document, string html, string baseFolder)
        {
            List<IElement> elements;
            try
            {
                elements = HtmlWorker.ParseToList(new StringReader(LocalImagesOnly(html, baseFolder)), new StyleSheet());
            }
            catch
            {
                elements = new List<IElement>();
                foreach (string line in SautinSoft.HtmlText.ToText(html).Split('\n'))
                    elements.Add(new Paragraph(line));
            }
            foreach (IElement element in elements)
                document.Add(element);
            if (elements.Count == 0)
                document.Add(new Paragraph(" "));
        }

        /// <summary>Drops head, style and script, and every image that isn't a local file (given its full path).</summary>
        private static string LocalImagesOnly(string html, string baseFolder)
        {
            html = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return Regex.Replace(html, @"<img\b[^>]*>", match =>
            {
                Match src = Regex.Match(match.Value, @"\bsrc\s*=\s*(""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
                if (!src.Success)
                    return "";
                string value = WebUtility.HtmlDecode(src.Groups[2].Success ? src.Groups[2].Value : src.Groups[3].Success ? src.Groups[3].Value : src.Groups[4].Value);
                if (value.StartsWith("file:", System.StringComparison.OrdinalIgnoreCase))
                    value = new System.Uri(value).LocalPath;
                if (value.Contains(":") && !Path.IsPathRooted(value))
                    return "";
                try
                {
                    string path = Path.IsPathRooted(value) ? value : Path.Combine(baseFolder, value);
                    if (!File.Exists(path))
                        return "";
                    return match.Value.Replace(src.Value, "src=\"" + WebUtility.HtmlEncode(Path.GetFullPath(path)) + "\"");
                }
                catch
                {
                    return "";
                }
            }, RegexOptions.IgnoreCase);
        }
    }
}
