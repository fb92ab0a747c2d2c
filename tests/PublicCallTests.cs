/*
 * Drives the library's public entry points end to end. Each test makes its inputs through Files
 * and calls a checker, counter, merger, saver or converter. It then checks the console output, the
 * return value or intResult, the task.ini the call writes, and the files it produces. Converters
 * list their outputs under [outputfiles] as file_0, file_1, … plus filecount, and a later call on
 * the same INI rewrites these entries. That is why OutputFile(0) always refers to the newest
 * call's output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace PubOperate.Tests
{
    /// <summary>Tests of the library's public calls, on files made for each test.</summary>
    public class PublicCallTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly Files files = new Files();

        public void Dispose()
        {
            files.Dispose();
        }

        private string Ini
        {
            get { return files.Path("task.ini"); }
        }

        /// <summary>
        /// Throws KeyNotFoundException if the call listed fewer than n + 1 outputs.
        /// </summary>
        private string OutputFile(int n)
        {
            return Files.Ini(Ini, "outputfiles")["file_" + n];
        }

        [Fact]
        public void CheckCipherPrintsAResultPerFileAndNothingOnACountMismatch()
        {
            string plain = files.Pdf("plain.pdf", "one");
            string locked = files.Data("locked.pdf");
            // Paths and passwords pair up by position. The plain file with "noPwd" gives 0, the
            // locked file with its password gives 0, and the locked file with a wrong password
            // gives -1.
            Assert.Equal("0|0|-1", Files.Console(() => new CheckCipher(plain + "|" + locked + "|" + locked, "noPwd|secret|wrong")));

            CheckCipher mismatch = null;
            // Two paths but one password: nothing is printed and intResult is -1.
            Assert.Equal("", Files.Console(() => mismatch = new CheckCipher(plain + "|" + locked, "noPwd")));
            Assert.Equal(-1, mismatch.intResult);
        }

        [Theory]
        [InlineData("pdf")]
        [InlineData("docx")]
        [InlineData("xlsx")]
        public void CheckFileContentCountsTheChosenPagesVisibleCharacters(string kind)
        {
            string[] pages = { "ab c", "de f", "gh  i" };
            string path = kind == "pdf" ? files.Pdf("in.pdf", pages) : kind == "docx" ? files.Docx("in.docx", pages) : files.Workbook("in.xlsx", pages);
            // Pages 1 and 3 are "ab c" and "gh  i". Spaces don't count, so the total is 3 + 3 = 6.
            Assert.Equal(6, new CheckFileContent(path, "", "1,3", "10").intResult);
            // The limit counts pages read: a limit of 1 stops after page 1.
            Assert.Equal(3, new CheckFileContent(path, "", "1,3", "1").intResult);
        }

        /// <summary>
        /// Letters without spaces are 15 + 11 + 12 = 38 on slide one and 11 + 11 + 1 = 23 on slide
        /// three.
        /// </summary>
        [Fact]
        public void CheckFileContentOnSlidesAndOnEmptyPages()
        {
            // Slide 1: "Title of slide one", "First bullet", "Second bullet"; slide 3: "No position A", "No position B", "3".
            Assert.Equal(38 + 23, new CheckFileContent(files.Data("slides.pptx"), "", "1,3", "10").intResult);
            // Page 2 holds only a space, so 0. A missing file gives -1 rather than an exception.
            Assert.Equal(0, new CheckFileContent(files.Pdf("empty.pdf", "x", " "), "", "2", "10").intResult);
            Assert.Equal(-1, new CheckFileContent(files.Path("missing.pdf"), "", "1", "10").intResult);
        }

        [Fact]
        public void PageCountsPrintedAndWrittenToTheIni()
        {
            // d.txt holds a real PDF yet gives -1, so the type comes from the extension. The
            // locked PDF gives 0, and the .xls counts its hidden sheet.
            string list = string.Join("|", files.Pdf("a.pdf", "1", "2", "3"), files.Docx("b.docx", "1", "2"), files.Path("missing.pdf"),
                files.Data("locked.pdf"), files.Workbook("c.xls", "1", "hidden:2"), files.Data("slides.pptx"), files.Pdf("d.txt", "1"));
            Assert.Equal("3|2|-1|0|2|3|-1", Files.Console(() => GetFilePageCount.GetFilePages(list)));
            Assert.Equal("3|2|-1|0|2|3|-1", Files.Console(() => GetFilePageCount.GetFilePagesByFile(list, Ini)));
            // GetFilePagesByFile also stores the printed string as pagenum under [filepagenum].
            Assert.Equal("3|2|-1|0|2|3|-1", Files.Ini(Ini, "filepagenum")["pagenum"]);
        }

        [Fact]
        public void FirstPageSizeInPoints()
        {
            string list = files.Pdf("a.pdf", "1") + "|" + files.Docx("b.docx", "1") + "|" + files.Data("slides.pptx");
            string printed = Files.Console(() => GetFilePageCount.getFileFirstPageWH(list, Ini));
            // Each file prints two CRLF-joined lines, and the files are joined by '|'. The .docx
            // page size is 11906 × 16838 twentieths of a point, which is 595.3 × 841.9 points.
            Assert.Equal("firstpageWidth=595\r\nfirstpageHeight=842|firstpageWidth=595.3\r\nfirstpageHeight=841.9|firstpageWidth=960\r\nfirstpageHeight=540", printed);
            Dictionary<string, string> ini = Files.Ini(Ini, "filepagenum");
            // The INI keeps firstpageInfo empty and firstpageWidth as the first file's width.
            Assert.Equal("", ini["firstpageInfo"]);
            Assert.Equal("595", ini["firstpageWidth"]);

            // A missing file after a read one gets an empty entry, not the size before it.
            Assert.Equal("firstpageWidth=595\r\nfirstpageHeight=842|", Files.Console(() => GetFilePageCount.getFileFirstPageWH(files.Path("a.pdf") + "|" + files.Path("missing.pdf"), Ini)));
        }

        [Fact]
        public void MergeFilesInOrderAndDeleteTheInputs()
        {
            string word = files.Docx("a.docx", "alpha") + "|" + files.Docx("b.docx", "beta", "gamma");
            // Returns 0. The second file's two pages follow the first file's page.
            Assert.Equal(0, MergeFile.MergeAllFiles(word, files.Path("all.docx")));
            Assert.Equal("alpha|beta|gamma", Files.DocxText(files.Path("all.docx")));
            Assert.False(File.Exists(files.Path("a.docx")));

            Assert.Equal(0, MergeFile.MergeAllFiles(files.Workbook("a.xlsx", "one", "two") + "|" + files.Workbook("b.xls", "three"), files.Path("all.xlsx")));
            // Sheets from an .xlsx and an .xls are renamed 1, 2, 3 in input order.
            Assert.Equal(new[] { "1:one", "2:two", "3:three" }, Files.Sheets(files.Path("all.xlsx")));

            File.WriteAllText(files.Path("a.txt"), "x\ny");
            File.WriteAllText(files.Path("b.srt"), "z");
            Assert.Equal(0, MergeFile.MergeAllFiles(files.Path("a.txt") + "|" + files.Path("b.srt"), files.Path("all.txt")));
            // Text files of any extension are joined line by line, each line ending in CRLF, so
            // "x\ny" becomes "x\r\ny\r\n".
            Assert.Equal("x\r\ny\r\nz\r\n", File.ReadAllText(files.Path("all.txt")));
            Assert.Equal(-1, MergeFile.MergeAllFiles("", files.Path("none.txt")));

            // A merge that fails on a later input deletes none of the inputs.
            File.WriteAllText(files.Path("bad.docx"), "not a docx");
            Assert.ThrowsAny<Exception>(() => MergeFile.MergeAllFiles(files.Docx("c.docx", "gamma") + "|" + files.Path("bad.docx"), files.Path("none.docx")));
            Assert.True(File.Exists(files.Path("c.docx")));
        }

        [Fact]
        public void SaveTextAsWordOrWorkbook()
        {
            SaveFile.Save2LocalFiles("doc", files.Path("t.doc"), "hello world");
            // "doc" writes an Open XML package even under a .doc name, since DocxText opens it.
            Assert.Equal("hello world", Files.DocxText(files.Path("t.doc")));

            SaveFile.Save2LocalFiles("xlsx", files.Path("t.xlsx"), "first\nsecond");
            // The lines go one per row down column A of the first sheet.
            Assert.Equal("first|second", Files.Sheets(files.Path("t.xlsx"))[0].Split(':')[1]);
            SaveFile.Save2LocalFiles("xlsx", files.Path("t.xlsx"), "first\r\nsecond\r\nthird");
            // Saving again to the same path leaves exactly three rows, so the file is replaced,
            // not added to.
            Assert.Equal("first|second|third", Files.Sheets(files.Path("t.xlsx"))[0].Split(':')[1]);
        }
        [Fact]
        public void ImagesToOnePdfAPagePerImageRotatedAndWatermarked()
        {
            // The "?90" suffix rotates the second image.
            string images = files.Image("a.png", 200, 100) + "|" + files.Image("b.jpg", 300, 160) + "?90";
            ToPdf toPdf = new ToPdf("img2pdf", images, files.Dir, Ini, "", files.Dir, "pdf", 1, "MARK", "0", "pics", "");
            Assert.Equal(0, toPdf.intResult);
            Assert.Equal(files.Path("pics.pdf"), OutputFile(0));
            using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(files.Path("pics.pdf")))
            {
                // Each page takes its image's pixel size in points. The rotated 300 × 160 image
                // gives a 160 × 300 page, and its samples are turned too.
                Assert.Equal(new[] { "200x100", "160x300" }, pdf.GetPages().Select(p => p.Width + "x" + p.Height));
                UglyToad.PdfPig.Content.IPdfImage turned = pdf.GetPage(2).GetImages().Single();
                Assert.Equal("160x300", turned.WidthInSamples + "x" + turned.HeightInSamples);
                // Arguments 1 and "MARK" draw the watermark as text.
                Assert.Contains("MARK", pdf.GetPage(1).Text);
            }

            // "0:1:1": A4 landscape pages, each image fitted and scaled to 90%.
            new ToPdf("img2pdf", images, files.Dir, Ini, "", files.Dir, "pdf", 0, "", "0", "a4", "0:1:1");
            Assert.Equal(new[] { "842x595", "842x595" }, Files.PdfSizes(OutputFile(0)));

            // A file that is not an image is skipped, and the files after it still make pages.
            File.WriteAllText(files.Path("bad.png"), "not an image");
            string[] parts = images.Split('|');
            new ToPdf("img2pdf", parts[0] + "|" + files.Path("bad.png") + "|" + parts[1], files.Dir, Ini, "", files.Dir, "pdf", 0, "", "0", "mixed", "");
            Assert.Equal(new[] { "200x100", "160x300" }, Files.PdfSizes(files.Path("mixed.pdf")));
        }

        [Theory]
        [InlineData("docx")]
        [InlineData("xlsx")]
        [InlineData("pptx")]
        public void DocumentsToAPdfPerRange(string kind)
        {
            string[] pages = { "page one", "page two", "page three" };
            string path = kind == "docx" ? files.Docx("in.docx", pages) : kind == "xlsx" ? files.Workbook("in.xlsx", pages) : files.Data("slides.pptx");
            // Range "1-2;3" gives one PDF per ';' group.
            ToPdf toPdf = new ToPdf("file2pdf", path, files.Dir, Ini, "1-2;3", files.Dir, "pdf", "", 0, "", "1", "0");
            Assert.Equal(0, toPdf.intResult);
            string name = Path.GetFileNameWithoutExtension(path);
            // The name is the input name, then '_', then the group's range text.
            Assert.Equal(files.Path(name + "_1-2.pdf"), OutputFile(0));
            Assert.Equal("2", Files.Ini(Ini, "outputfiles")["filecount"]);
            List<string> first = Files.PdfPages(OutputFile(0));
            List<string> second = Files.PdfPages(OutputFile(1));
            Assert.Equal(2, first.Count);
            Assert.Single(second);
            Assert.Contains(kind == "pptx" ? "Title of slide one" : "page one", first[0]);
            Assert.Contains(kind == "pptx" ? "Slide two box" : "page two", first[1]);
            Assert.Contains(kind == "pptx" ? "No position A" : "page three", second[0]);
        }

        [Fact]
        public void DocumentToPdfWithWatermarkOrScannedPages()
        {
            string path = files.Docx("in.docx", "page one", "page two");
            new ToPdf("file2pdf", path, files.Dir, Ini, "2", files.Dir, "pdf", "", 1, "MARK", "1", "0");
            // Range "2" keeps only page two, and the watermark is drawn on it as text.
            string text = Files.PdfPages(OutputFile(0)).Single();
            Assert.Contains("page two", text);
            Assert.Contains("MARK", text);

            // strExtendInfo "1": each page becomes an image, with no text left.
            new ToPdf("file2pdf", path, files.Dir, Ini, "", files.Dir, "pdf", "", 0, "", "1", "1");
            using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(OutputFile(0)))
            {
                Assert.Equal(2, pdf.NumberOfPages);
                Assert.Empty(pdf.GetPage(2).Letters);
                Assert.Single(pdf.GetPage(2).GetImages());
            }
        }

        [Fact]
        public void ToWordAFilePerRangeWithTheDocumentAtWaterPathAppended()
        {
            string pdf = files.Pdf("in.pdf", "page one", "page two", "page three");
            string water = files.Docx("water.docx", "made by PubOperate");
            // The paragraphs of the .docx in the last argument are appended to every output.
            ToWord toWord = new ToWord("pdf2word", pdf, files.Dir, Ini, "1-2;3", files.Dir, "docx", "", water);
            Assert.Equal(0, toWord.intResult);
            Assert.Equal("page one|page two|made by PubOperate", Files.DocxText(files.Path("in_1-2.docx")));
            Assert.Equal("page three|made by PubOperate", Files.DocxText(OutputFile(1)));
        }

        [Fact]
        public void ToExcelASheetPerPageOrAllOnOneSheet()
        {
            string pdf = files.Pdf("in.pdf", "page one", "page two", "page three");
            // With "0", each page gets its own sheet, named by page number, with its text in A1.
            Assert.Equal(0, new ToExcel("pdf2excel", pdf, files.Dir, Ini, "1-2;3", files.Dir, "xlsx", "", "0").intResult);
            Assert.Equal(new[] { "1:page one", "2:page two" }, Files.Sheets(OutputFile(0)));
            Assert.Equal(new[] { "3:page three" }, Files.Sheets(OutputFile(1)));

            // With "1", the whole range goes on one sheet, one row per page.
            new ToExcel("pdf2excel", pdf, files.Dir, Ini, "2-3", files.Dir, "xlsx", "", "1");
            Assert.Equal("page two|page three", Files.Sheets(OutputFile(0)).Single().Split(':')[1]);
        }

        [Fact]
        public void ToHtmlAPagePerRangeWithItsFilesFolder()
        {
            string pdf = files.Pdf("in.pdf", "page one", "page two", "page three");
            Assert.Equal(0, new ToHtml("pdf2html", pdf, files.Dir, Ini, "1-2;3", files.Dir, "html", "").intResult);
            // Unlike the PDF, Word and Excel outputs, the name has no '_': in1-2.html.
            Assert.Equal(files.Path("in1-2.html"), OutputFile(0));
            string first = File.ReadAllText(OutputFile(0));
            string second = File.ReadAllText(OutputFile(1));
            Assert.True(first.Contains("page two") && !first.Contains("page three"), first);
            Assert.True(second.Contains("page three") && !second.Contains("page one"), second);
            // The second output gets its own in3_files folder holding style.css.
            Assert.True(File.Exists(files.Path("in3_files/style.css")));
        }

        [Fact]
        public void ToImgAnImagePerPageInANewFolder()
        {
            string pdf = files.Pdf("in.pdf", "page one", "page two", "page three");
            // At 72 dpi a 595 × 842 point page becomes 595 × 842 pixels. Only pages 1 and 3 are
            // written, so file_1 is page three.
            Assert.Equal(0, new ToImg("pdf2img", pdf, files.Dir, Ini, "1,3", files.Dir, "png", "", "72", "0", 0, "", false, "0", "0").intResult);
            Assert.Equal(Path.Combine(files.Dir, "in_TOIMG_PubOperate", "in_3.png"), OutputFile(1));
            using (Bitmap page = new Bitmap(OutputFile(1)))
            {
                Assert.Equal(new Size(595, 842), page.Size);
                // The text starts 842 − 700 = 142 pixels down, inside the searched band from y 130
                // to 280.
                Assert.True(Dark(page, 60, 130, 160, 150, 0.5f) > 0, "the page's text is drawn");
            }
        }

        [Fact]
        public void ToImgLongPictureWithTiledWatermarkAndGif()
        {
            string pdf = files.Pdf("in.pdf", "page one", "page two", "page three");
            // The last two arguments, "1" and "1", stack the pages into one long picture with
            // watermark tiles. The third argument is the output base, which gives long_0.png.
            new ToImg("pdf2img", pdf, files.Path("long"), Ini, "", files.Dir, "png", "", "72", "0", 0, "", false, "1", "1");
            Assert.Equal(files.Path("long_0.png"), OutputFile(0));
            using (Bitmap pic = new Bitmap(OutputFile(0)))
            {
                // Three stacked 842-pixel pages make 2526 rows.
                Assert.Equal(new Size(595, 3 * 842), pic.Size);
                Assert.True(Dark(pic, 60, 842 * 2 + 130, 160, 150, 0.5f) > 0, "page three's text is at the bottom");
                // A threshold of 0.95 counts faint tiles. Page one's text ends above y 280, so
                // dark pixels between 400 and 700 come from the watermark.
                Assert.True(Dark(pic, 0, 400, 595, 300, 0.95f) > 1000, "the blank middle of page one holds watermark tiles");
            }

            // With gif output and stacking on, the three pages become frames of one GIF.
            new ToImg("pdf2img", pdf, files.Path("anim"), Ini, "", files.Dir, "gif", "", "72", "0", 0, "", false, "0", "1");
            Assert.Equal(files.Path("anim_0.gif"), OutputFile(0));
            using (Image gif = Image.FromFile(OutputFile(0)))
            {
                Assert.Equal(3, gif.GetFrameCount(System.Drawing.Imaging.FrameDimension.Time));
            }

            // Each page-range group makes its own long picture, listed after the one before it.
            new ToImg("pdf2img", pdf, files.Path("groups"), Ini, "1-2;3", files.Dir, "png", "", "72", "0", 0, "", false, "0", "1");
            // With stacking, each group gives one picture, two pages tall and one page tall.
            Assert.Equal("2", Files.Ini(Ini, "outputfiles")["filecount"]);
            using (Image first = Image.FromFile(OutputFile(0)))
            using (Image second = Image.FromFile(OutputFile(1)))
            {
                Assert.Equal(new[] { new Size(595, 2 * 842), new Size(595, 842) }, new[] { first.Size, second.Size });
            }
        }

        [Fact]
        public void ToImgGroupsListEveryImageTilesEachRangeAndKeepWorkbookFormats()
        {
            string pdf = files.Pdf("in.pdf", "page one", "page two", "page three");
            new ToImg("pdf2img", pdf, files.Dir, Ini, "1-2;3", files.Dir, "png", "", "72", "0", 0, "", false, "0", "0");
            // Without stacking, every page in every group gets its own image.
            Assert.Equal("3", Files.Ini(Ini, "outputfiles")["filecount"]);
            Assert.Equal(new[] { "in_1.png", "in_2.png", "in_3.png" }, Enumerable.Range(0, 3).Select(n => Path.GetFileName(OutputFile(n))));

            // Each group of a .docx is rendered from its own PDF: page three is not page one again.
            new ToImg("doc2img", files.Docx("in.docx", "page one", "page two", "page three"), files.Dir, Ini, "1;3", files.Dir, "png", "", "72", "0", 0, "", false, "0", "0");
            Assert.Equal("2", Files.Ini(Ini, "outputfiles")["filecount"]);
            using (Bitmap one = new Bitmap(OutputFile(0)))
            using (Bitmap three = new Bitmap(OutputFile(1)))
            {
                // "page three" has two more letters than "page one", so more ink shows that the
                // second image is not page one drawn again.
                Assert.True(Dark(three, 0, 0, 595, 300, 0.5f) > Dark(one, 0, 0, 595, 300, 0.5f), "\"page three\" has more ink than \"page one\"");
            }

            // Second-to-last argument "1" tiles the watermark on each image of slides two and
            // three.
            new ToImg("ppt2img", files.Data("slides.pptx"), files.Dir, Ini, "2-3", files.Dir, "png", "", "72", "0", 0, "", false, "1", "0");
            for (int n = 0; n < 2; n++)
            {
                using (Bitmap slide = new Bitmap(OutputFile(n)))
                {
                    Assert.True(Dark(slide, 0, 380, 400, 160, 0.95f) > 500, "slide " + (n + 2) + " holds watermark tiles");
                }
            }

            new ToImg("xls2img", files.Workbook("in.xlsx", "one", "two"), files.Dir, Ini, "", files.Dir, "jpg", "", "72", "0", 0, "", false, "0", "0");
            using (Image sheet = Image.FromFile(OutputFile(1)))
            {
                // "jpg" output is saved as real JPEG; file_1 is the second sheet.
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, sheet.RawFormat);
            }
        }

        /// <summary>How many pixels of the area are darker than the brightness given.</summary>
        private static int Dark(Bitmap bmp, int x, int y, int w, int h, float brightness)
        {
            // Scans x to x + w − 1 and y to y + h − 1, and GetPixel throws outside the bitmap.
            // GetBrightness runs from 0 to 1, so 0.5 catches ink and 0.95 also catches pale tints.
            int count = 0;
            for (int i = x; i < x + w; i++)
            {
                for (int j = y; j < y + h; j++)
                {
                    count += bmp.GetPixel(i, j).GetBrightness() < brightness ? 1 : 0;
                }
            }
            return count;
        }
    }
}
