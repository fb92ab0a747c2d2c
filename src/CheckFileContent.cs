/*
 * Counts the visible text characters on chosen pages of a PDF, Word, Excel or PowerPoint document
 * and leaves the count in intResult. The constructor parses the page limit, opens the file through
 * AsPoseFile and passes each document object it exposes to the matching check. That check reads
 * pages from the parsed range until the limit is reached, removes line breaks, tabs and spaces,
 * and stores the remaining length. intResult stays -1 when no check sets it, such as when the file
 * does not open or has no pages, and is 0 when the pages read held no text. GetPdfContent,
 * WordToPdf and PptToPdf instead count text after converting a document to PDF in memory.
 */
using System;
using System.Text;
using System.IO;
using PubMethod;
using Aspose.Words;
using Aspose.Pdf.Text;
using System.Collections.Generic;

namespace PubOperate
{
    /// <summary>
    /// 检测文档指定页有文字的情况
    /// </summary>
    public class CheckFileContent
    {
        /// <summary>
        /// 检测文件指定页的文字情况（检测文件内容是否为空）
        /// </summary>
        /// <param name="strFilePath">要检测的文本，多个文件，以|分割</param>
        /// <param name="strFilePwd">文件密码</param>
        /// <param name="strPageRange">检测的页码</param>
        /// <param name="strLimitPageNum">检测文字的页码上限</param>
        public CheckFileContent(string strFilePath, string strFilePwd, string strPageRange,string strLimitPageNum)
        {
            //初始化默认值
            intResult = -1;
            // Stays -1 until strLimitPageNum is parsed; a limit that does not parse stops the
            // check before any page is read.
            intDefaultPageNum = -1;
            try
            {
                // A non-numeric limit throws here, before the file is opened, and the outer catch
                // logs it with intResult left at -1.
                intDefaultPageNum = int.Parse(strLimitPageNum);
                // AsPoseFile reports through bIsOpened whether the file opened; if it stays false,
                // no check runs and intResult stays -1.
                bool bIsOpened = false;
                //检测文档类型
                AsPoseFile asFile = new AsPoseFile(strFilePath, "",strFilePwd,ref bIsOpened);
                // The checks run in the order PDF, Word, Excel, PowerPoint, each only when its
                // document field is non-null; if more than one were set, the last one to run would
                // decide intResult.
                if (bIsOpened)
                {
                    //获取PDF指定页的文字
                    if (asFile.pdfFile != null)
                    {
                        PDFCheckContent(asFile.pdfFile, strPageRange);
                    }
                    //获取Word指定页的文字
                    if (asFile.wordFile != null)
                    {
                        WordCheckContent(asFile.wordFile, strPageRange);
                    }
                    //获取Excel指定页的文字
                    if (asFile.excelFile != null)
                    {
                        ExcelCheckContent(asFile.excelFile, strPageRange);
                    }
                    //获取PPT指定页的文字
                    if (asFile.pptFile != null)
                    {
                        PPTCheckContent(asFile.pptFile, strPageRange);
                    }
                    //释放资源
                    if (asFile.pdfFile != null)
                    {
                        asFile.pdfFile.FreeMemory();
                        asFile.pdfFile.Dispose();
                    }
                    if (asFile.pptFile != null) { asFile.pptFile.Dispose(); }
                    if (asFile.excelFile != null) { asFile.excelFile.Dispose(); }
                }
                pubMethod.memoryDispose(this);
            }
            catch (Exception ex)
            {
                // Errors from parsing the limit or opening the file are appended to errlog.txt in
                // the application folder under the TOTEXT tag, and intResult keeps -1.
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString()+ "：TOTEXT：" + ex.Message + ex.StackTrace);
            }
        }


        #region 字段

        /// <summary>
        /// 返回检测结果
        /// </summary>
        public int intResult;

        /// <summary>
        /// 默认检测页数上限
        /// </summary>
        public int intDefaultPageNum;
        #endregion
        

        #region 方法定义
        /// <summary>
        /// 输出PDF指定页的文字
        /// </summary>
        /// <param name="PdfFile">PDF文档对象</param>
        /// <param name="strPageRange">页码范围字符串</param>
        protected void PDFCheckContent(Aspose.Pdf.Document PdfFile, string strPageRange)
        {
            try
            {
                //获取文档页数
                int pageCount = PdfFile.Pages.Count;
                // An empty PDF returns at once, so intResult stays -1 from the constructor rather
                // than becoming 0.
                if (pageCount == 0)
                {
                    return;
                }
                //根据指定页范围，获取文档指定页码
                List<int> PageRange = Fpagenum.GetPage(strPageRange, pageCount);
                if (PageRange == null || PageRange.Count < 1)
                {
                    PageRange = new List<int>();
                    for (int i = 1; i <= pageCount; i++)
                    {
                        PageRange.Add(i);
                    }
                }
                // nReadPages counts only pages whose text was read without an exception, so a
                // failing page does not use up the limit.
                int nReadPages = 0;
                string pdfText = "";
                for (int i = 0; i < PageRange.Count; i++)
                {
                    try
                    {
                        // The limit is compared with ==, so a limit of 0 reads no page and a
                        // negative limit never matches and reads the whole range. Example: limit 3
                        // over pages 1 to 10 reads pages 1, 2 and 3, and page 4 as well if one of
                        // those throws.
                        if (nReadPages == this.intDefaultPageNum)
                        {
                            break;
                        }
                        //20201031：PDF正序拆分；检测前几页的文字是否有，如有跳出循环
                        TextAbsorber textAbsorber = new TextAbsorber();
                        // Aspose.Pdf numbers pages from 1, so the range values are used unchanged;
                        // a number outside the document throws and the inner catch skips it.
                        PdfFile.Pages[PageRange[i]].Accept(textAbsorber);
                        pdfText += textAbsorber.Text;
                        nReadPages++;
                    }
                    catch { }
                }
                // The result is the text length once CRLF pairs, tabs and spaces are removed.
                // Example: "Ab c\r\nd" becomes "Abcd", giving 4.
                if (!string.IsNullOrEmpty(pdfText))
                {
                    pdfText = pdfText.Replace("\r\n", "");
                    pdfText = pdfText.Replace("\t", "");
                    pdfText = pdfText.Replace(" ", "");
                    this.intResult = pdfText.Length;
                }
                else
                {
                    this.intResult = 0;
                }
                // TextPrint has an empty body, so this call writes nothing to disk.
                TextPrint(@"D:\PDF.txt", pdfText);
            }
            catch (Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：PDFCheckContent发生错误：" + ex.Message + "||" + ex.StackTrace + "||" + ex.Source);
            }
        }

        /// <summary>
        ///  输出Word指定页的文字
        /// </summary>
        /// <param name="wordFile">Word文档对象</param>
        /// <param name="strPageRange">页码范围字符串</param>
        protected void WordCheckContent(Aspose.Words.Document wordFile, string strPageRange)
        {
            try
            {
                int pageCount = wordFile.PageCount;
                if (pageCount == 0)
                {
                    return;
                }
                //根据指定页范围，获取文档指定页码
                List<int> PageRange = Fpagenum.GetPage(strPageRange, pageCount);
                if (PageRange == null || PageRange.Count < 1)
                {
                    PageRange = new List<int>();
                    for (int i = 1; i <= pageCount; i++)
                    {
                        PageRange.Add(i);
                    }
                }
                string wordContent = "";
                //2016.1.13-----获取可见的段落集合
                NodeCollection chs = wordFile.GetChildNodes(NodeType.Paragraph, true);
                // The LayoutCollector gives the 1-based page each paragraph starts on, and that
                // number is compared directly with the requested page numbers.
                Aspose.Words.Layout.LayoutCollector lc = new Aspose.Words.Layout.LayoutCollector(wordFile);
                int nReadPages = 0;
                for (int i = 0; i < PageRange.Count; i++)
                {
                    try
                    {
                        if (nReadPages == this.intDefaultPageNum)
                        {
                            break;
                        }
                        // isexit records that at least one paragraph of the current page has been
                        // taken.
                        bool isexit = false;
                        // Paragraphs come in document order, so those starting on one page sit
                        // together; after a match, the first paragraph that starts elsewhere ends
                        // the scan for this page. A paragraph that begins on an earlier page and
                        // runs onto this one is not counted for it.
                        for (int k = 0; k < chs.Count; k++)
                        {
                            if (lc.GetStartPageIndex(chs[k]) == PageRange[i])
                            {
                                Aspose.Words.Paragraph paragraph = chs[k] as Aspose.Words.Paragraph;
                                if (paragraph != null)
                                {
                                    // This call unlinks any fields found in this paragraph.
                                    paragraph.Range.UnlinkFields();
                                    // Only run text is joined; after the fields are unlinked,
                                    // their results are plain runs and count with the rest.
                                    for (int j = 0; j < paragraph.Runs.Count; j++)
                                    {
                                        wordContent += paragraph.Runs[j].Text;
                                    }
                                    isexit = true;
                                }
                            }
                            else if (isexit)
                            {
                                break;
                            }
                        }
                        // A requested page counts toward the limit even when no paragraph starts
                        // on it.
                        nReadPages++;
                    }
                    catch { }
                }
                // Carriage returns, form feeds, tabs and spaces are removed before counting.
                // Example: "A b\tc\f" counts 3.
                if (!string.IsNullOrEmpty(wordContent))
                {
                    wordContent = wordContent.Replace("\r", "");
                    wordContent = wordContent.Replace("\f", "");
                    wordContent = wordContent.Replace("\t", "");
                    wordContent = wordContent.Replace(" ", "");
                    this.intResult = wordContent.Length;
                }
                else
                {
                    this.intResult = 0;
                }
                TextPrint(@"D:\Word.txt", wordContent);
            }
            catch (Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：WordCheckContent：" + ex.Message + "||" + ex.StackTrace + "||" + ex.Source);
            }
        }

        /// <summary>
        ///  输出Excel指定页的文字
        /// </summary>
        /// <param name="excelFile">Excel文档对象</param>
        /// <param name="strPageRange">页码范围字符串</param>
        protected void ExcelCheckContent(Aspose.Cells.Workbook excelFile, string strPageRange)
        {
            try
            {
                // Worksheets stand in for pages, so page n of the range means the nth sheet.
                int pageCount = excelFile.Worksheets.Count;  //获取文件总页数
                if (pageCount == 0)
                {
                    return;
                }
                // byteNew collects the text export of every sheet read, one after another.
                byte[] byteNew = new byte[0];
                Aspose.Cells.TxtSaveOptions txtSaveOption = new Aspose.Cells.TxtSaveOptions ();
                // Cells in a row are tab-separated in the text export, and the tabs are removed
                // again before counting.
                txtSaveOption.Separator = '\t';
                //根据指定页范围，获取文档指定页码
                List<int> PageRange = Fpagenum.GetPage(strPageRange, pageCount);
                if (PageRange == null || PageRange.Count < 1)
                {
                    PageRange = new List<int>();
                    for (int i = 1; i <= pageCount; i++)
                    {
                        PageRange.Add(i);
                    }
                }
                int nReadPages = 0;
                for (int i = 0; i < PageRange.Count; i++)
                {
                    try
                    {
                        if (nReadPages == this.intDefaultPageNum)
                        {
                            break;
                        }
                        MemoryStream ms = new MemoryStream();   //20201030增加内存流，解决Excel导出时重复的情况
                        // The 1-based page becomes the 0-based sheet index and is made active, and
                        // the text export is taken from the active sheet, so each pass yields one
                        // sheet's text. Example: page 2 activates sheet index 1.
                        excelFile.Worksheets.ActiveSheetIndex = PageRange[i] - 1;
                        excelFile.Save(ms, txtSaveOption);
                        ms.Position = 0;
                        byte[] bytes = ms.ToArray();
                        ms.Close();
                        ms.Dispose();
                        // The collected bytes and the new export are joined into a fresh array
                        // with the old bytes first: 10 bytes already held plus a 6-byte export
                        // give 16 bytes.
                        byte[] bytesNew = new byte[byteNew.Length + bytes.Length];
                        Array.Copy(byteNew, 0, bytesNew, 0, byteNew.Length);
                        Array.Copy(bytes, 0, bytesNew, byteNew.Length, bytes.Length);
                        byteNew = bytesNew;
                        nReadPages++;
                    }
                    catch{}
                }
                // All the joined exports are decoded as UTF-8 in one step.
                string tempText = System.Text.Encoding.UTF8.GetString(byteNew);
                if (!string.IsNullOrEmpty(tempText))
                {
                    // Doubled quotes are parked as "#*", every remaining quote is dropped, then
                    // each parked pair turns back into one quote. Example: "a""b" becomes "a#*b",
                    // then a#*b, then a"b, so only quotes that belong to the cell text are
                    // counted.
                    tempText = tempText.Replace("\"\"", "#*");
                    tempText = tempText.Replace("\"", "");
                    tempText = tempText.Replace("#*", "\"");
                    // Then CRLF pairs, tabs and spaces are removed and the rest is counted.
                    tempText = tempText.Replace("\r\n", "");
                    tempText = tempText.Replace("\t", "");
                    tempText = tempText.Replace(" ", "");
                    this.intResult = tempText.Length;
                }
                else
                {
                    this.intResult = 0;
                }
                TextPrint(@"D:\Excel.txt", tempText);
            }
            catch (Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：ExcelCheckContent发生错误：" + ex.Message + "||" + ex.StackTrace + "||" + ex.Source);
            }
        }

        /// <summary>
        ///  输出PPT指定页的文字
        /// </summary>
        /// <param name="pptFile">PPT文档对象</param>
        /// <param name="strPageRange">页码范围字符串</param>
        protected void PPTCheckContent(Aspose.Slides.Presentation pptFile, string strPageRange)
        {
            try
            {
                // Slides stand in for pages here.
                int pageCount = pptFile.Slides.Count;
                if (pageCount == 0)
                {
                    return;
                }
                //根据指定页范围，获取文档指定页码
                List<int> PageRange = Fpagenum.GetPage(strPageRange, pageCount);
                if (PageRange == null || PageRange.Count < 1)
                {
                    PageRange = new List<int>();
                    for (int i = 1; i <= pageCount; i++)
                    {
                        PageRange.Add(i);
                    }
                }
                int nReadPages = 0;
                string strText = "";
                for (int i = 0; i < PageRange.Count; i++)
                {
                    try
                    {
                        if (nReadPages == this.intDefaultPageNum)
                        {
                            break;
                        }
                        // Page numbers start at 1 and the slide collection at 0, so page 1 reads
                        // slide index 0.
                        int index = PageRange[i] - 1;
                        Aspose.Slides.ISlide bSlide = pptFile.Slides[index];
                        for (int j = 0; j < bSlide.Shapes.Count; j++)
                        {
                            // Only AutoShape text frames add text; pictures, tables, groups and
                            // other shape types add nothing.
                            if (bSlide.Shapes[j] is Aspose.Slides.AutoShape)
                            {
                                var shape = (Aspose.Slides.AutoShape)bSlide.Shapes[j];
                                strText += shape.TextFrame.Text;
                            }
                        }
                        nReadPages++;
                    }
                    catch { }
                }
                if (!string.IsNullOrEmpty(strText))
                {
                    // Example: "Title\r\nLine two" becomes "TitleLinetwo" and counts 12.
                    strText = strText.Replace("\r", "");
                    strText = strText.Replace("\t", "");
                    strText = strText.Replace("\n", "");
                    strText = strText.Replace(" ", "");
                    this.intResult = strText.Length;
                }
                else
                {
                    this.intResult = 0;
                }
                TextPrint(@"D:\PPT.txt", strText);
            }
            catch (Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：PPTCheckContent发生错误：" + ex.Message + "||" + ex.StackTrace + "||" + ex.Source);
            }
        }


        /// <summary>
        /// PDF文件获取指定页码的文字情况（检测文件内容是否为空）
        /// </summary>
        /// <param name="PdfFile">PDF文档对象</param>
        /// <param name="pageRange">页码列表</param>
        protected void GetPdfContent(Aspose.Pdf.Document PdfFile, List<int> pageRange)
        {
            //通过PDF解析
            string strGetNote = "";
            // Every listed page is read with no page limit; a page that throws is skipped, and the
            // stripped length is stored in intResult as in PDFCheckContent.
            for (int i = 0; i < pageRange.Count; i++)
            {
                try
                {
                    TextAbsorber textAbsorber = new TextAbsorber();
                    PdfFile.Pages[pageRange[i]].Accept(textAbsorber);
                    strGetNote += textAbsorber.Text;
                }
                catch { }
            }
            if (!string.IsNullOrEmpty(strGetNote))
            {
                strGetNote = strGetNote.Replace("\r\n", "");
                strGetNote = strGetNote.Replace("\t", "");
                strGetNote = strGetNote.Replace(" ", "");
                this.intResult = strGetNote.Length;
            }
            else
            {
                this.intResult = 0;
            }
        }

        /// <summary>
        /// 测试文本输出到本地
        /// </summary>
        /// <param name="strPath">路径</param>
        /// <param name="strContent">文本</param>
        protected void TextPrint(string strPath, string strContent)
        {
        }


        /// <summary>
        /// 【不使用】把Word转为PDF，Word文件可以直接获取带数字的图片，获取文字不准确
        /// </summary>
        /// <param name="wordFile"></param>
        /// <param name="strPageRange"></param>
        protected void WordToPdf(Aspose.Words.Document wordFile, string strPageRange)
        {
            try
            {
                int pageCount = wordFile.PageCount;
                if (pageCount == 0)
                {
                    return;
                }
                // The Word document is rendered to PDF 1.7 in memory with all fonts embedded, and
                // the text of that PDF is counted instead of the Word runs.
                Aspose.Words.Saving.PdfSaveOptions saveOption = new Aspose.Words.Saving.PdfSaveOptions()
                {
                    JpegQuality = 100,
                    Compliance = Aspose.Words.Saving.PdfCompliance.Pdf17,
                    CreateNoteHyperlinks = true,
                    ExportDocumentStructure = true,
                    FontEmbeddingMode = Aspose.Words.Saving.PdfFontEmbeddingMode.EmbedAll,
                    ImageCompression = Aspose.Words.Saving.PdfImageCompression.Jpeg,
                    TextCompression = Aspose.Words.Saving.PdfTextCompression.None,
                    SaveFormat =Aspose.Words.SaveFormat.Pdf
                };
                MemoryStream ms = new MemoryStream();
                wordFile.Save(ms, saveOption);
                // The PDF is loaded from the same stream the Word document was just saved into.
                Aspose.Pdf.Document  PdfFile= new Aspose.Pdf.Document(ms);
                ms.Flush();
                //根据指定页范围，获取文档指定页码
                // The range is checked against the Word page count, not the page count of the
                // converted PDF.
                List<int> PageRange = Fpagenum.GetPage(strPageRange, pageCount);
                if (PageRange == null || PageRange.Count < 1)
                {
                    PageRange = new List<int>();
                    for (int i = 1; i <= pageCount; i++)
                    {
                        PageRange.Add(i);
                    }
                }
                this.GetPdfContent(PdfFile, PageRange);
                PdfFile.FreeMemory();
                PdfFile.Dispose();
                ms.Close();
                ms.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are logged under the WordCheckContent tag, the same tag the direct Word
                // check uses.
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：WordCheckContent：" + ex.Message + "||" + ex.StackTrace + "||" + ex.Source);
            }
        }

        /// <summary>
        /// 【不使用】把PPT转为PDF，PPT文件可以直接获取带数字的图片，获取文字不准确
        /// </summary>
        /// <param name="pptFile"></param>
        /// <param name="strPageRange"></param>
        protected void PptToPdf(Aspose.Slides.Presentation pptFile, string strPageRange)
        {
            try
            {
                int pageCount = pptFile.Slides.Count;
                if (pageCount == 0)
                {
                    return;
                }
                Stream ms = new MemoryStream();
                // Each slide becomes a PDF page, so the slide-based range applies to the converted
                // pages.
                pptFile.Save(ms, Aspose.Slides.Export.SaveFormat.Pdf);
                Aspose.Pdf.Document PdfFile = new Aspose.Pdf.Document(ms);
                ms.Flush();
                //根据指定页范围，获取文档指定页码
                List<int> PageRange = Fpagenum.GetPage(strPageRange, pageCount);
                if (PageRange == null || PageRange.Count < 1)
                {
                    PageRange = new List<int>();
                    for (int i = 1; i <= pageCount; i++)
                    {
                        PageRange.Add(i);
                    }
                }
                this.GetPdfContent(PdfFile, PageRange);
                PdfFile.FreeMemory();
                PdfFile.Dispose();
                ms.Close();
                ms.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are logged under the same tag as PPTCheckContent.
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：PPTCheckContent发生错误：" + ex.Message + "||" + ex.StackTrace + "||" + ex.Source);
            }
        }
        #endregion
    }
}
