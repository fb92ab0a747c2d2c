// Part of the Aspose stand-in (see README.md), not Aspose code: writes pages of plain text as a PDF
// through PdfPig, for the Words, Cells and Slides stand-ins' "save as PDF".
using System.Collections.Generic;
using System.Text;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Aspose
{
    /// <summary>One page: its size in points and its text lines.</summary>
    internal class TextPage
    {
        public double Width;
        public double Height;
        public List<TextLine> Lines = new List<TextLine>();
    }

    /// <summary>A line of text; X and Y are in points from the page's top left corner to the line's top.</summary>
    internal class TextLine
    {
        public string Text;
        public double X;
        public double Y;
        public double Size = 11;
    }

    internal static class PdfText
    {
        /// <summary>The pages as a PDF in Helvetica; a character that font cannot encode is written as '?'.</summary>
        internal static byte[] Write(IEnumerable<TextPage> pages)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            bool any = false;
            foreach (TextPage page in pages)
            {
                any = true;
                PdfPageBuilder pb = builder.AddPage(page.Width, page.Height);
                // A page with no operators gets an empty deflate stream under Mono, which readers reject.
                pb.ResetColor();
                foreach (TextLine line in page.Lines)
                {
                    string text = Encodable(pb, font, line.Text);
                    if (text.Trim().Length == 0)
                    {
                        continue;
                    }
                    pb.AddText(text, line.Size, new PdfPoint(line.X, page.Height - line.Y - line.Size), font);
                }
            }
            if (!any)
            {
                builder.AddPage(595, 842).ResetColor();
            }
            return builder.Build();
        }

        /// <summary>The text with each character Helvetica cannot encode written as '?' (tabs as spaces, other control characters left out).</summary>
        internal static string Encodable(PdfPageBuilder pb, PdfDocumentBuilder.AddedFont font, string text)
        {
            text = (text ?? "").Replace('\t', ' ');
            try
            {
                pb.MeasureText(text, 10, new PdfPoint(0, 0), font);
                return text;
            }
            catch
            {
                // Some character can't be encoded: find which, one at a time.
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                string s = c.ToString();
                try
                {
                    pb.MeasureText(s, 10, new PdfPoint(0, 0), font);
                }
                catch
                {
                    s = char.IsControl(c) ? "" : "?";
                }
                sb.Append(s);
            }
            return sb.ToString();
        }
    }
}
