/*
 * Converts a PDF, Word, Excel or PowerPoint source to HTML, one file per semicolon-separated page
 * range, and reports progress and output paths through an INI file. The constructor opens the
 * source and names each output. CToHtml renders Office sources to PDF through ToPdf and trims a
 * PDF source to the requested pages on a copy. FileToHTML runs the save on a ThreadPar worker
 * thread and estimates progress from files appearing in the <name>_files folder. ThreadPar reports
 * only failure, so completion is inferred from what appears on disk.
 */
using System;
using System.IO;
using PubMethod;
using System.Text.RegularExpressions;
using System.Threading;

namespace PubOperate
{
    public class ToHtml
    {
        /// <summary>
        /// 0 on success. Set to -1 when the source cannot be opened, the constructor throws, or a
        /// range's HTML save fails. A failed range does not stop later ranges.
        /// </summary>
        public int intResult = 0;

        public ToHtml(string taskType, string filesPath, string outPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd, int progStart = 0, int progEnd = 100)
        {
            try
            {
                string strFileName = pubMethod.ReplaceFileNameStr(Path.GetFileNameWithoutExtension(filesPath));
                
                strFileName=Regex.Replace(strFileName, "[^a-zA-Z0-9\u4e00-\u9fa5\\s]", "");
                Console.WriteLine("strNewFileName", strFileName);
                if (pageRange == null)
                {
                    pageRange = string.Empty;
                }
                else
                {
                    // A non-null range is normalized by Fpagenum.strMergeNum before splitting. A
                    // null range becomes a single empty range.
                    pageRange = Fpagenum.strMergeNum(pageRange, true);
                }
                bool bIsOpened = false;
                AsPoseFile asp = new AsPoseFile(filesPath, iniPath, filePwd, ref  bIsOpened);

                if (bIsOpened)
                {
                    string[] splitChar = { ";" };
                    string[] strRanges = pageRange.Split(splitChar, StringSplitOptions.None);
                    for (int i = 0; i < strRanges.Length; i++)
                    {
                        // Same equal split as the Excel path: each slice is 95 / (number of
                        // ranges) wide, starting at 5, with the end clamped to 99.
                        progStart = 95 / strRanges.Length * i + 5;
                        progEnd = 95 / strRanges.Length * (i + 1) + 5;
                        if (progEnd >= 100)
                        {
                            progEnd = 99;
                        }
                        // The range text is appended with no separator. E.g. "doc" and "1-3" give
                        // doc1-3.html and a folder base of doc1-3, so FileToHTML watches
                        // doc1-3_files. On a name clash, a random number from 1000 to 9998 is
                        // inserted between name and range for both paths.
                        string strFileName1 = Path.Combine(outPath, strFileName + strRanges[i] + ".html");
                        string strFolder = Path.Combine(outPath, strFileName + strRanges[i]);
                        if (File.Exists(strFileName1))
                        {
                            //重名
                            int intRandom = new Random().Next(1000, 9999);
                            strFileName1 = Path.Combine(outPath, strFileName + intRandom + strRanges[i] + ".html");
                            strFolder = Path.Combine(outPath, strFileName + intRandom + strRanges[i]);
                        }

                        CToHtml(asp.pdfFile, asp.wordFile, asp.excelFile, asp.pptFile, taskType, strFileName1, strFolder, iniPath, strRanges[i], tempFolder, fileExt, filePwd, progStart, progEnd);

                        // The file is listed even if its save failed; only intResult records the
                        // failure.
                        iniHelp.Write(iniPath, "outputfiles", "file_" + i, strFileName1, "");
                    }
                    iniHelp.Write(iniPath, "outputfiles", "filecount", strRanges.Length.ToString(), "");
                    iniHelp.Write(iniPath, "progress", "progress", "100", "");
                    try
                    {
                        if (asp.pdfFile != null)
                        {
                            asp.pdfFile.FreeMemory();
                            asp.pdfFile.Dispose();
                        }

                        if (asp.pptFile != null)
                        {
                            asp.pptFile.Dispose();
                        }

                        if (asp.excelFile != null)
                        {
                            asp.excelFile.Dispose();
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    intResult = -1;
                }

            }
            catch (Exception e)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：TOHTML：" + e.Message + e.StackTrace);
                intResult = -1;
            }

            pubMethod.memoryDispose(this);
        }


        /// <summary>
        /// Office sources are rendered to PDF during the first half of the slice, with the range
        /// passed to ToPdf. The range is then cleared, and the remaining half covers the HTML save.
        /// A PDF source keeps its range and is trimmed here instead.
        /// </summary>
        private void CToHtml(Aspose.Pdf.Document pdfFile, Aspose.Words.Document wordFile, Aspose.Cells.Workbook excelFile, Aspose.Slides.Presentation pptFile, string taskType, string fileOutPath, string folderOutPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd, int progStart, int progEnd)
        {
            if (wordFile != null)
            {
                ToPdf tdp = new ToPdf();
                tdp.WORDtoPDF(taskType, wordFile, string.Empty, iniPath, pageRange, tempFolder, fileExt, filePwd, progStart, progStart + ((progEnd - progStart) / 2), 0, null, "0");
                pdfFile = tdp.pdfoutFile;
                progStart = progStart + ((progEnd - progStart) / 2);
                pageRange = "";
                iniHelp.Write(iniPath, "progress", "progress", progStart.ToString(), "");
            }
            else if (pptFile != null)
            {
                ToPdf tdp = new ToPdf();
                tdp.PPTtoPDF(taskType, pptFile, string.Empty, iniPath, pageRange, tempFolder, fileExt, filePwd, progStart, progStart + ((progEnd - progStart) / 2), 0, null, "0");
                pdfFile = tdp.pdfoutFile;
                progStart = progStart + ((progEnd - progStart) / 2);
                pageRange = "";
                iniHelp.Write(iniPath, "progress", "progress", progStart.ToString(), "");
            }
            else if (excelFile != null)
            {
                ToPdf tdp = new ToPdf();
                tdp.EXCELtoPDF(taskType, excelFile, string.Empty, iniPath, pageRange, tempFolder, fileExt, filePwd, progStart, progStart + ((progEnd - progStart) / 2), 0, null, "1", "0");
                pdfFile = tdp.pdfoutFile;
                progStart = progStart + ((progEnd - progStart) / 2);
                pageRange = "";
                iniHelp.Write(iniPath, "progress", "progress", progStart.ToString(), "");
            }

            //原始总页数
            int totalPage = pdfFile.Pages.Count;
            //处理页码
            pageRange = Fpagenum.numberDeduction(pageRange,totalPage);

            
            System.Collections.Generic.List<int> listPageNum = new System.Collections.Generic.List<int>();
            //处理页范围，
            if (pageRange.Length > 0)
            {
                // An unparsable range falls back to every page. The full list then fails the
                // totalPage > length test below, so the document is left whole.
                listPageNum = Fpagenum.GetPage(Fpagenum.strMergeNum(pageRange,true), totalPage);
                //处理处理page参数，参数错误时页码失效并信息置空
                if (listPageNum == null || listPageNum.Count < 1)
                {
                    listPageNum = new System.Collections.Generic.List<int>();
                    for (int i = 1; i <= totalPage; i++)
                        listPageNum.Add(i);
                }

                // These page numbers are passed to Pages.Delete. Trimming is skipped for "all",
                // for an empty range, or when the list is as long as the document.
                int[] arrDeletePages = listPageNum.ToArray();

                if (!pageRange.Equals("all", StringComparison.OrdinalIgnoreCase) && !pageRange.Equals("") && totalPage > arrDeletePages.Length)
                {
                    // A PDF source serves every range, so the pages are cut from a copy of it.
                    Aspose.Pdf.Document rangeFile = new Aspose.Pdf.Document();
                    rangeFile.Pages.Add(pdfFile.Pages);
                    pdfFile = rangeFile;
                    pdfFile.Pages.Delete(arrDeletePages);
                }
            }

            // FileToHTML returns once the save thread fails or style.css appears in the _files
            // folder.
            FileToHTML(pdfFile, fileOutPath, folderOutPath, iniPath, progStart, progEnd);
            pdfFile.FreeMemory();
            iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
            pubMethod.memoryDispose(this);
        }

        private void FileToHTML(Aspose.Pdf.Document pdfFile, string fileOutPath, string folderOutPath, string iniPath, int progStart, int progEnd)
        {
            try
            {
                ThreadPar t = new ThreadPar();
                t.outfilePath = fileOutPath;
                t.pdfDochtml = pdfFile;
                Thread td = new Thread(t.pdf_to_html_callback);
                td.Start();
                int n = 1;
                int n2 = n;
                int pageCount = pdfFile.Pages.Count;
                // With no pages, this returns before any polling, although the save thread has
                // already been started.
                if (pageCount == 0) return;
                int nTimedPage = 1;
                // threadResult stays 0 on success and becomes -1 only on failure. So this loop
                // ends either through the break when n reaches pageCount, or when the save fails.
                while (t.threadResult == 0)
                {
                    n2 = n;
                    // Once <folder>_files exists and holds any file, n advances by one per pass,
                    // with a 30 ms pause, as a rough count toward pageCount.
                    if (Directory.Exists(folderOutPath + @"_files"))
                    {
                        if (Directory.GetFiles(folderOutPath + @"_files").Length > 0 || Directory.GetFiles(folderOutPath + @"_files", string.Format(@"img_{0}.*", n.ToString().PadLeft(2, '0'))).Length > 0)
                        {
                            n = n + 1;
                        }
                    }
                    else
                    {
                        // Before the folder appears, progress advances one estimated page per
                        // sleep and never goes past pageCount. E.g. a slice of 52–99 with 10 pages
                        // and nTimedPage 2 gives 2*46/10 = 9, reported as 61. Longer documents
                        // sleep longer, from 1 s under 50 pages up to 5 s from 200 pages.
                        if (nTimedPage < pageCount)
                        {
                            nTimedPage++;
                            iniHelp.Write(iniPath, "progress", "progress", (nTimedPage * (progEnd - progStart - 1) / (pageCount) + progStart).ToString(), "");
                        }
                        if (pageCount < 50)
                        {
                            Thread.Sleep(1000);
                        }
                        else if (pageCount < 100)
                        {
                            Thread.Sleep(2000);
                        }
                        else if (pageCount < 200)
                        {
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            Thread.Sleep(5000);
                        }
                    }

                    if (n >= pageCount)
                    {
                        break;
                    }

                    if (n2 != n)
                    {
                        Thread.Sleep(30);
                    }
                }

                //判断css文件是否捕获到
                while (t.threadResult == 0)
                {
                    if (Directory.Exists(folderOutPath + @"_files"))
                    {
                        if (Directory.GetFiles(folderOutPath + @"_files", "style.css").Length > 0)
                        {
                            break;

                        }
                    }
                }

                if (t.threadResult == -1)
                {
                    intResult = -1;
                }
            }
            catch
            {
                intResult = -1;
            }
        }
    }

    /// <summary>
    /// Carries the output path and document into the save thread and reports back through
    /// threadResult. threadResult is set only when the save throws.
    /// </summary>
    public class ThreadPar
    {
        public int threadResult = 0;
        string _outfilePath = string.Empty;
        public string outfilePath
        {
            get
            {
                return _outfilePath;
            }
            set
            {
                _outfilePath = value;
            }
        }
        /// <summary>
        /// This default document is replaced by FileToHTML before the thread starts.
        /// </summary>
        Aspose.Pdf.Document _pdfDochtml = new Aspose.Pdf.Document();

        public Aspose.Pdf.Document pdfDochtml
        {
            get
            {
                return _pdfDochtml;
            }
            set
            {
                _pdfDochtml = value;
            }
        }

        public void pdf_to_html_callback()
        {
            try
            {
                // Any exception is kept inside the thread and turned into threadResult -1.
                pdfDochtml.Save(outfilePath, Aspose.Pdf.SaveFormat.Html);
            }
            catch
            {
                threadResult = -1;
            }

        }
    }

}
