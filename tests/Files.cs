/*
 * Builds each test's input files inside one temporary folder and reads results back as plain
 * strings that tests can compare. An instance owns that folder. The makers (Data, Pdf, Docx,
 * Workbook and Image) each write one file under it and return the file's full path, and Dispose
 * deletes the folder along with everything the tests wrote there. The static readers accept any
 * path and open, read and close the file within the call. They turn PDFs, .docx files, workbooks,
 * captured console output and INI sections into lists, joined strings or dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace PubOperate.Tests
{
    /// <summary>Makes the tests' input files in a folder of their own and reads outputs back.</summary>
    internal class Files : IDisposable
    {
        /// <summary>
        /// Set once when the instance is built, so each owner gets its own folder and every maker
        /// below writes into it.
        /// </summary>
        public readonly string Dir = PubMethod.pubMethod.getTempWorkDir();

        public void Dispose()
        {
            PubMethod.pubMethod.DeleteFolder(Dir);
        }

        public string Path(string name)
        {
            return System.IO.Path.Combine(Dir, name);
        }

        /// <summary>A copy of a file under tests/data.</summary>
        public string Data(string name)
        {
            // The data folder sits beside the test assembly. File.Copy is called without
            // overwrite, so asking for the same name twice in one instance throws IOException.
            File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name), Path(name));
            return Path(name);
        }

        /// <summary>An A4 PDF with a page per text.</summary>
        public string Pdf(string name, params string[] pages)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (string text in pages)
            {
                // Pages are 595 × 842 points (A4), and the 12-point text starts at (72, 700)
                // measured from the bottom left. At 72 dpi it therefore lands about 842 − 700 =
                // 142 pixels below the top of a rendered page.
                builder.AddPage(595, 842).AddText(text, 12, new PdfPoint(72, 700), font);
            }
            File.WriteAllBytes(Path(name), builder.Build());
            return Path(name);
        }

        /// <summary>A .docx with a page per text, split by page breaks.</summary>
        public string Docx(string name, params string[] pages)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Create(Path(name), WordprocessingDocumentType.Document))
            {
                W.Body body = new W.Body();
                for (int i = 0; i < pages.Length; i++)
                {
                    if (i > 0)
                    {
                        // Every page after the first is preceded by a paragraph holding only a
                        // page break. That paragraph has no text, which is why DocxText drops
                        // empty paragraphs.
                        body.Append(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
                    }
                    // Preserve keeps doubled, leading and trailing spaces as written, as in "gh
                    // i".
                    body.Append(new W.Paragraph(new W.Run(new W.Text(pages[i]) { Space = SpaceProcessingModeValues.Preserve })));
                }
                // Sizes are in twentieths of a point, so 11906 × 16838 is 595.3 × 841.9 points.
                body.Append(new W.SectionProperties(new W.PageSize { Width = 11906U, Height = 16838U }));
                doc.AddMainDocumentPart().Document = new W.Document(body);
            }
            return Path(name);
        }

        /// <summary>A workbook (.xls or .xlsx by the name) with a sheet per text in A1; "hidden:" hides the sheet.</summary>
        public string Workbook(string name, params string[] sheets)
        {
            // Only a name ending in ".xls" gives the binary format; any other name is written as
            // .xlsx.
            IWorkbook book = name.EndsWith(".xls") ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            for (int i = 0; i < sheets.Length; i++)
            {
                ISheet sheet = book.CreateSheet("S" + (i + 1));
                // Sheets are named S1, S2, … by position. Every "hidden:" is removed from the cell
                // text, but only a leading one hides the sheet, so "hidden:2" gives a hidden sheet
                // whose A1 reads "2".
                sheet.CreateRow(0).CreateCell(0).SetCellValue(sheets[i].Replace("hidden:", ""));
                book.SetSheetHidden(i, sheets[i].StartsWith("hidden:") ? SheetState.Hidden : SheetState.Visible);
            }
            using (FileStream fs = File.Create(Path(name)))
            {
                book.Write(fs);
            }
            return Path(name);
        }

        /// <summary>An image of one colour with a black bar across its top quarter.</summary>
        public string Image(string name, int width, int height)
        {
            using (Bitmap bmp = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.SkyBlue);
                // The bar height uses integer division: a 100-pixel-high image gets black rows 0
                // to 24.
                g.FillRectangle(Brushes.Black, 0, 0, width, height / 4);
                // A name ending in ".png" is saved as PNG, and any other name as JPEG, whatever
                // its extension.
                bmp.Save(Path(name), name.EndsWith(".png") ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            return Path(name);
        }

        /// <summary>Each page's text.</summary>
        public static List<string> PdfPages(string path)
        {
            using (PdfDocument pdf = PdfDocument.Open(path))
            {
                // The texts are copied into a list before the using block closes the document.
                return pdf.GetPages().Select(p => p.Text).ToList();
            }
        }

        /// <summary>Each page's size as "WxH" in points.</summary>
        public static List<string> PdfSizes(string path)
        {
            using (PdfDocument pdf = PdfDocument.Open(path))
            {
                return pdf.GetPages().Select(p => p.Width + "x" + p.Height).ToList();
            }
        }

        /// <summary>The .docx's paragraphs' text, joined by '|'.</summary>
        public static string DocxText(string path)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Open(path, false))
            {
                // Dropping empty paragraphs, such as the page-break ones Docx adds, leaves only
                // real text, e.g. "alpha|beta|gamma".
                return string.Join("|", doc.MainDocumentPart.Document.Body.Descendants<W.Paragraph>().Select(p => p.InnerText).Where(t => t.Length > 0));
            }
        }

        /// <summary>Each sheet as "name:" and its first column's text, joined by '|'.</summary>
        public static List<string> Sheets(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                IWorkbook book = WorkbookFactory.Create(fs);
                DataFormatter format = new DataFormatter();
                // WorkbookFactory detects .xls or .xlsx from the content. Rows run from 0 to
                // LastRowNum, and a missing row yields an empty entry, so positions stay aligned.
                // Only column A is read.
                return Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetAt(i)).Select(s => s.SheetName + ":" + string.Join("|",
                    Enumerable.Range(0, s.LastRowNum + 1).Select(r => s.GetRow(r) == null ? "" : format.FormatCellValue(s.GetRow(r).GetCell(0))))).ToList();
            }
        }

        /// <summary>What the action printed to the console.</summary>
        public static string Console(Action action)
        {
            TextWriter old = System.Console.Out;
            StringWriter writer = new StringWriter();
            System.Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so an action that throws does not leave later output going
                // into this writer.
                System.Console.SetOut(old);
            }
            return writer.ToString();
        }

        /// <summary>The INI file's key=value lines under [section].</summary>
        public static Dictionary<string, string> Ini(string path, string section)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>();
            string current = null;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("["))
                {
                    // Trim strips the brackets from both ends, so "[progress]" becomes "progress".
                    current = line.Trim('[', ']');
                }
                else if (current == section && line.Contains("="))
                {
                    // The key is the text before the first '=' and the value is everything after
                    // it, so values may contain '='. A repeated key keeps its last value, and
                    // nothing is trimmed.
                    keys[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
            }
            return keys;
        }
    }
}
