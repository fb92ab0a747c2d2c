/*
 * Converts a PDF, Word, Excel or PowerPoint source into one Excel workbook per semicolon-separated
 * page range, and reports progress and output paths through an INI file. The constructor opens the
 * source, renders non-PDF sources to PDF through ToPdf, and hands a PDF plus a list of page
 * numbers to CToexcel. CToexcel exports each page to its own worksheet in temporary .xls files of
 * 50 pages each. It then merges those files into the final workbook, either as separate sheets or
 * stacked into one. GetImgByPdf and AddImgToExcel place a page's stamp and resource images onto
 * the first worksheet of that page's export.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using PubMethod;
using System.Drawing.Imaging;
using Aspose.Pdf;
using System.Drawing;


namespace PubOperate
{
    public class ToExcel
    {
        /// <summary>
        /// 0 after a successful run. Set to -1 when the source cannot be opened or the constructor
        /// throws. All work happens in the constructor, so callers read this afterwards.
        /// </summary>
        public int intResult = 0;

        /// <summary>
        /// progStart is written to the INI file once before the range loop. After that, progStart
        /// and progEnd are recomputed for each range, so the progEnd passed in is never used.
        /// </summary>
        public ToExcel(string taskType, string filesPath, string outPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd,string oneSheet, int progStart = 5, int progEnd = 100)
        {
            try
            {
                // A null range is treated as empty. Splitting an empty string gives one empty
                // range, so the result is one output file with no range suffix.
                if (pageRange == null)
                {
                    pageRange = string.Empty;
                }

                bool bIsOpened = false;
                // AsPoseFile opens the source and reports success through bIsOpened. The branches
                // below test pptFile, wordFile and excelFile in that order and fall back to
                // pdfFile.
                AsPoseFile asp = new AsPoseFile(filesPath, iniPath, filePwd, ref  bIsOpened);
                iniHelp.Write(iniPath, "progress", "progress", progStart.ToString(), "");
                if (bIsOpened)
                {
                    string strFileName = pubMethod.ReplaceFileNameStr(Path.GetFileNameWithoutExtension(filesPath));
                    string[] splitChar = { ";" };

                    // StringSplitOptions.None keeps empty entries, so "1-3;;5" yields three ranges
                    // and three output files.
                    string[] strRanges = pageRange.Split(splitChar, StringSplitOptions.None);

                    string strOutPath = Path.Combine(outPath, strFileName);
                    for (int i = 0; i < strRanges.Length; i++)
                    {
                        string strnewOutPath = string.Empty;
                        // With several ranges, each file gets the range text as a suffix, e.g.
                        // report_1-3.xlsx. A single range keeps the plain name.
                        if (strRanges.Length > 1)
                        {
                            strnewOutPath = strOutPath + "_" + strRanges[i] + "." + fileExt;
                        }
                        else
                        {
                            strnewOutPath = strOutPath + "." + fileExt;
                        }

                        // An existing file is never overwritten. A random number from 1000 to 9998
                        // is appended once, and the new name is not checked again.
                        if (File.Exists(strnewOutPath))
                        {
                            int intRandom = new Random().Next(1000, 9999);
                            strnewOutPath = Path.Combine(Path.GetDirectoryName(strnewOutPath), Path.GetFileNameWithoutExtension(strnewOutPath) + "_" + intRandom.ToString() + Path.GetExtension(strnewOutPath));
                        }
                        // Each range gets an equal slice of 5–100, using integer division. With 2
                        // ranges, 95/2 is 47, giving 5–52 and then 52–99. With 1 range the end
                        // would be 100, so it is clamped to 99 and 100 is reported only after
                        // cleanup.
                        progStart = 95 / strRanges.Length * i + 5;
                        progEnd = 95 / strRanges.Length * (i + 1) + 5;
                        if (progEnd >= 100)
                        {
                            progEnd = 99;
                        }
                        // Office sources are rendered to PDF during the first half of the slice,
                        // with the range passed to ToPdf. Every page of the resulting document is
                        // then exported during the second half. The converted document is disposed
                        // here because a new one is produced for each range.
                        if (asp.pptFile != null)
                        {
                            ToPdf tdp = new ToPdf();
                            tdp.PPTtoPDF(taskType, asp.pptFile, string.Empty, iniPath, strRanges[i], tempFolder, fileExt, filePwd, progStart, progStart + (progEnd - progStart) / 2, 0, null, "0");
                            int pdfPages =tdp.pdfoutFile.Pages.Count;
                            List<int> listPages = new List<int>();
                            for (int j = 1; j <= pdfPages; j++)
                            {
                                listPages.Add(j);
                            }
                            iniHelp.Write(iniPath, "progress", "progress", (progStart + (progEnd - progStart) / 2).ToString(), "");
                            CToexcel(tdp.pdfoutFile, strnewOutPath, iniPath, listPages, tempFolder,oneSheet,progStart + (progEnd - progStart) / 2, progEnd);
                            tdp.pdfoutFile.Dispose();
                            iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
                            iniHelp.Write(iniPath, "outputfiles", "file_" + i, strnewOutPath, "");
                        }
                        else if (asp.wordFile != null)
                        {
                            ToPdf tdp = new ToPdf();
                            tdp.WORDtoPDF(taskType, asp.wordFile, string.Empty, iniPath, strRanges[i], tempFolder, fileExt, filePwd, progStart, progStart + (progEnd - progStart) / 2, 0, null, "0");
                            int pdfPages = tdp.pdfoutFile.Pages.Count;
                            List<int> listPages = new List<int>();
                            for (int j = 1; j <= pdfPages; j++)
                            {
                                listPages.Add(j);
                            }
                            iniHelp.Write(iniPath, "progress", "progress", (progStart + (progEnd - progStart) / 2).ToString(), "");
                            CToexcel(tdp.pdfoutFile, strnewOutPath, iniPath, listPages, tempFolder, oneSheet, progStart + (progEnd - progStart) / 2, progEnd);
                            tdp.pdfoutFile.Dispose();
                            iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
                            iniHelp.Write(iniPath, "outputfiles", "file_" + i, strnewOutPath, "");
                        }
                        else if (asp.excelFile != null)
                        {
                            ToPdf tdp = new ToPdf();
                            // Same flow as the other Office branches; EXCELtoPDF takes one extra
                            // flag argument.
                            tdp.EXCELtoPDF(taskType, asp.excelFile, string.Empty, iniPath, strRanges[i], tempFolder, fileExt, filePwd, progStart, progStart + (progEnd - progStart) / 2, 0, null, "1", "0");
                            int pdfPages = tdp.pdfoutFile.Pages.Count;
                            List<int> listPages = new List<int>();
                            for (int j = 1; j <= pdfPages; j++)
                            {
                                listPages.Add(j);
                            }
                            iniHelp.Write(iniPath, "progress", "progress", (progStart + (progEnd - progStart) / 2).ToString(), "");
                            CToexcel(tdp.pdfoutFile, strnewOutPath, iniPath, listPages, tempFolder, oneSheet, progStart + (progEnd - progStart) / 2, progEnd);
                            tdp.pdfoutFile.Dispose();
                            iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
                            iniHelp.Write(iniPath, "outputfiles", "file_" + i, strnewOutPath, "");
                        }
                        else
                        {
                            // A PDF source is exported directly over the whole slice. If the range
                            // gives a null or empty page list, every page is exported instead.
                            int totalPage = asp.pdfFile.Pages.Count;
                            List<int> listPageNum = Fpagenum.GetPage(strRanges[i], asp.pdfFile.Pages.Count);
                            if (listPageNum == null || listPageNum.Count < 1)
                            {
                                listPageNum = new List<int>();
                                for (int j = 1; j <= totalPage; j++)
                                {
                                    listPageNum.Add(j);
                                }
                            }
                            CToexcel(asp.pdfFile, strnewOutPath, iniPath,listPageNum, tempFolder, oneSheet, progStart, progEnd);
                            iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
                            iniHelp.Write(iniPath, "outputfiles", "file_" + i, strnewOutPath, "");
                        }
                    }
                    // filecount equals the number of ranges, matching the file_0 … file_n-1 keys
                    // written in the loop.
                    iniHelp.Write(iniPath, "outputfiles", "filecount", strRanges.Length.ToString(), "");
                    // Any failure while releasing the sources is swallowed, so the final progress
                    // of 100 is still written.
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
                    iniHelp.Write(iniPath, "progress", "progress", "100", "");
                }
                else
                {
                    intResult = -1;
                }

            }
            catch (Exception e)
            {
                // The failure is logged with its stack trace to errlog.txt in the application base
                // directory. Outputs already recorded for earlier ranges stay listed in the INI
                // file.
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：图片转pdf发生错误：" + e.Message + e.StackTrace);
                intResult = -1;
            }
            pubMethod.memoryDispose(this);
        }

        /// <summary>
        /// Exports the 1-based page numbers in pageList from pdfFile to outPath. Pages are
        /// processed in chunks of 50. Each chunk is built in its own workbook and saved to a
        /// temporary .xls file, then a second pass reloads those files in order. When oneSheet is
        /// "1", all pages are stacked into one worksheet. Any other value gives one sheet per page,
        /// named with its page number.
        /// </summary>
        public void CToexcel(Document pdfFile, string outPath, string iniPath, List<int> pageList, string tempFolder, string oneSheet,int progStart = 5, int progEnd = 100)
        {
            ExcelSaveOptions xlsOption = new ExcelSaveOptions();
            xlsOption.UniformWorksheets = true;
            xlsOption.MinimizeTheNumberOfWorksheets = false;
            
            //每个分块sheet数
            int nSheetPart = 50;
            // Example: 120 pages give ceil(120/50) = 3 chunks, covering list indexes 0–49, 50–99
            // and 100–119. An empty list still gets one chunk.
            int nCountPart = (int)Math.Ceiling((double)pageList.Count / nSheetPart);
            if (nCountPart == 0)
            {
                nCountPart = 1;
            }

            // A new GUID prefix keeps this run's temporary file names apart from any others in the
            // same folder.
            string strMutilFilePre = String.Format("temp{0:N}_", Guid.NewGuid());
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);//创建文件夹
            }

            // The first pass reports progress up to progStart + intTimes, reserving 4 points for
            // merging. A slice narrower than 4 gets no per-page progress. Example: a slice of
            // 52–99 gives intTimes 43.
            int intTimes = progEnd - progStart;
            int intResidue = 4;
            if (intTimes < intResidue)
            {
                intResidue = intTimes;
                intTimes = 0;
            }
            else
            {
                intTimes = intTimes - intResidue;
            }

            for (int i = 1; i <= nCountPart; i++)
            {
                Workbook wbTemp = new Workbook();
                wbTemp.Worksheets.Clear();
                //生成分割文件生成一份xls文件，并针对这份文件每页存为一个sheet，并放在wbTemp中
                string strFileTempPath = Path.Combine(tempFolder, string.Format("{0}{1}.xls", strMutilFilePre, i));
                FileStream fsTemp = new FileStream(strFileTempPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                int nStart = (i - 1) * nSheetPart;
                // nEnd is the exclusive end index of this chunk, capped at the list length.
                int nEnd = i * nSheetPart > pageList.Count ? pageList.Count : i * nSheetPart;
                if (nEnd == 0) nEnd = 1;
                for (int j = nStart; j < nEnd; j++)
                {
                    //每一页sheet
                    Document docNew = new Document();
                    MemoryStream stmPage = new MemoryStream();


                    try
                    {
                        //每一页pdf
                        Page pgeFile = pdfFile.Pages[pageList[j]];
                        // Each page is copied into a one-page document and saved as Excel on its
                        // own, so a failure loses only that page.
                        docNew.Pages.Add(pgeFile);
                        docNew.Save(stmPage, xlsOption);

                        Workbook excelPage = new Workbook(stmPage);
                        // Images are added separately by GetImgByPdf, reading page 1 of the
                        // one-page document.
                        GetImgByPdf(docNew, excelPage, 1);

                        wbTemp.Worksheets.Add(pageList[j].ToString());
                        // The sheet just added sits at position j minus the chunk start; e.g. list
                        // index 53 in chunk 2 goes to sheet 3. This relies on every earlier page
                        // of the chunk having added exactly one sheet.
                        wbTemp.Worksheets[j - (i - 1) * nSheetPart].Copy(excelPage.Worksheets[0]);

                        excelPage.Dispose();

                        pgeFile.FreeMemory();
                        pgeFile.Dispose();
                    }
                    catch
                    {
                        // On failure, a blank sheet named with the page number is added unless one
                        // was already added. This keeps sheet positions aligned with list indexes
                        // for the following pages.
                        if (wbTemp.Worksheets.Count < j - nStart + 1)
                        {
                            wbTemp.Worksheets.Add(pageList[j].ToString());
                        }
                    }

                    docNew.FreeMemory();
                    docNew.Dispose();
                    stmPage.Close();
                    stmPage.Dispose();

                    // Per-page progress is j * (intTimes - 1) / pageList.Count + progStart, with j
                    // counted over the whole list. Example: intTimes 43, 10 pages and j = 5 give
                    // 5*42/10 = 21, reported as progStart + 21.
                    iniHelp.Write(iniPath, "progress", "progress", (j * (intTimes - 1) / (pageList.Count) + progStart).ToString(), "");
                }
                wbTemp.Save(fsTemp, Aspose.Cells.SaveFormat.Auto);
                fsTemp.Close();
                fsTemp.Dispose();
            }
            iniHelp.Write(iniPath, "progress", "progress", (progStart + intTimes).ToString(), "");
            Workbook wbOut = new Workbook();
            wbOut.Worksheets.Clear();

            int intMaxRow = 0;
            Worksheet sheetOut = null;
            // Second pass: temporary files are read back in chunk order and deleted after use, so
            // page order in the output follows pageList.
            for (int i = 1; i <= nCountPart; i++)
            {
                string strFileTempPath = Path.Combine(tempFolder, string.Format("{0}{1}.xls", strMutilFilePre, i));
                FileStream fsTemp = new FileStream(strFileTempPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                Workbook wbTemp = new Workbook(fsTemp);
                for (int j = 0; j < wbTemp.Worksheets.Count; j++)
                {
                    if (oneSheet == "1")
                    {
                        // The single output sheet is created on the first source sheet.
                        if (sheetOut == null)
                        {
                            wbOut.Worksheets.Add();
                            sheetOut = wbOut.Worksheets[0];
                        }
                        Range ragFrom = wbTemp.Worksheets[j].Cells.MaxDisplayRange;
                        // The destination keeps the source's first row and column but is shifted
                        // down by intMaxRow, the total rows pasted so far. E.g. after a first page
                        // of 30 rows, the second page starts 30 rows lower.
                        Range ragTo = sheetOut.Cells.CreateRange(ragFrom.FirstRow + intMaxRow, ragFrom.FirstColumn, ragFrom.RowCount, ragFrom.ColumnCount);
                        PasteOptions options = new PasteOptions();
                        options.PasteType = PasteType.All;
                        options.SkipBlanks = true;
                        options.OnlyVisibleCells = true;
                        // Column width and row height are capped at 255 and 408 and then rounded
                        // up before pasting. E.g. a height of 512.3 becomes 408, and a width of
                        // 20.4 becomes 21.
                        if (ragFrom.ColumnWidth > 255)
                        {
                            ragFrom.ColumnWidth = 255;
                        }
                        if (ragFrom.RowHeight > 408)
                        {
                            ragFrom.RowHeight = 408;
                        }
                        ragFrom.ColumnWidth = Math.Ceiling(ragFrom.ColumnWidth);
                        ragFrom.RowHeight = Math.Ceiling(ragFrom.RowHeight);
                        ragTo.Copy(ragFrom, options);                        
                        intMaxRow = ragFrom.RowCount + intMaxRow;
                    }
                    else
                    {
                        // Sheet names are the page numbers given when the chunk was built.
                        string strName = wbTemp.Worksheets[j].Name;
                        wbOut.Worksheets.Add(strName);
                        wbOut.Worksheets[strName].Copy(wbTemp.Worksheets[j]);
                    }
                }
                fsTemp.Close();
                fsTemp.Dispose();
                wbTemp.Dispose();

                //删除所有临时文件
                if (File.Exists(strFileTempPath))
                {
                    File.Delete(strFileTempPath);
                }
            }
            // The output is written once, after every temporary file has been merged and deleted.
            wbOut.Save(outPath);
            pubMethod.memoryDispose(this);
            iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");

        }

        /// <summary>
        /// 转换pdf图片到excle对象
        /// </summary>
        /// <param name="excelFile"></param>
        /// <param name="ImgStream"></param>
        /// <param name="nImgWidth"></param>
        /// <param name="nImgHeight"></param>
        /// <param name="nMaxColWidth"></param>
        protected void AddImgToExcel(Workbook excelFile, Stream ImgStream, int nImgWidth, int nImgHeight, ref int nMaxColWidth)
        {
            // Pictures are fitted into a 600 × 300 box as a percentage scale. If the image is
            // relatively wider than 2:1, the width decides; otherwise the height does. Example:
            // 1200 × 400 has ratio 3, so the scale is 600/1200*100 = 50. For 400 × 900 it is
            // 300/900*100 = 33.3, cast to 33. Images already inside the box stay at 100.
            double nWidth = 600;
            double nHeight = 300;
            double nScale = 100;
            double nScaleW = nScale;
            double nScaleH = nScale;
            if (nImgWidth > nWidth || nImgHeight > nHeight)
            {
                if ((double)nImgWidth / nImgHeight > nWidth / nHeight)
                {
                    nScaleW = nScaleH = (nWidth / nImgWidth) * nScale;
                }
                else
                {
                    nScaleW = nScaleH = nHeight / nImgHeight * nScale;
                }
            }

            // The target row is the display range's row count, moved up one when that count is 1
            // or the sheet already holds pictures. Pictures always go in column 0.
            int iMaxRow = excelFile.Worksheets[0].Cells.MaxDisplayRange.RowCount;
            if (1 == iMaxRow || excelFile.Worksheets[0].Pictures.Count > 0)
            {
                iMaxRow--;
            }
            excelFile.Worksheets[0].Pictures.Add(iMaxRow, 0, ImgStream, (int)nScaleW, (int)nScaleH);
            if (excelFile.Worksheets[0].Pictures.Count > 0)
            {

                // The newest picture sets its row's height in pixels. Column 0 widens to the
                // widest picture so far, which is tracked in nMaxColWidth across calls from one
                // GetImgByPdf run.
                Picture img = excelFile.Worksheets[0].Pictures[excelFile.Worksheets[0].Pictures.Count - 1];
                excelFile.Worksheets[0].Cells.SetRowHeightPixel(iMaxRow, img.Height);
                if (nMaxColWidth < img.Width)
                {
                    nMaxColWidth = img.Width;
                }
                excelFile.Worksheets[0].Cells.SetColumnWidthPixel(0, nMaxColWidth);
            }
        }

        /// <summary>
        /// 从pdf转excel页面中获取图片
        /// </summary>
        /// <param name="pdfFile"></param>
        /// <param name="excelFile"></param>
        /// <param name="page"></param>
        protected void GetImgByPdf(Document pdfFile, Workbook excelFile, int page)
        {
            // Nothing is done when the export produced no sheet or the document has no pages. page
            // is a 1-based Aspose.Pdf index.
            if (excelFile.Worksheets.Count == 0 || pdfFile.Pages.Count == 0)
            {
                return;
            }

            // nMaxColWidth is shared by both loops, so column 0 ends up as wide as the widest
            // image placed from the page.
            int nMaxColWidth = 0;
            if (pdfFile.Pages[page].Annotations != null && pdfFile.Pages[page].Annotations.Count > 0)
            {
                int count = pdfFile.Pages[page].Annotations.Count;
                // Only stamp annotations that carry an image are used. System.Drawing reads the
                // image's pixel size, and any failure skips just that annotation.
                for (int i = 1; i <= count; i++)
                {
                    try
                    {
                        if (null != pdfFile.Pages[page].Annotations[i] as Aspose.Pdf.Annotations.StampAnnotation)
                        {
                            if (null != ((Aspose.Pdf.Annotations.StampAnnotation)pdfFile.Pages[page].Annotations[i]).Image)
                            {
                                System.Drawing.Image imgTemp = System.Drawing.Image.FromStream(((Aspose.Pdf.Annotations.StampAnnotation)pdfFile.Pages[page].Annotations[i]).Image);
                                AddImgToExcel(excelFile, ((Aspose.Pdf.Annotations.StampAnnotation)pdfFile.Pages[page].Annotations[i]).Image, imgTemp.Width, imgTemp.Height, ref nMaxColWidth);
                                imgTemp.Dispose();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            if (pdfFile.Pages[page].Resources.Images != null && pdfFile.Pages[page].Resources.Images.Count > 0)
            {
                XImageCollection imgs = pdfFile.Pages[page].Resources.Images;
                // Each resource image is re-encoded as JPEG in memory before it is placed. An
                // error skips only that image.
                for (int i = 1; i <= imgs.Count; i++)
                {
                    try
                    {
                        XImage img = imgs[i];
                        MemoryStream stm = new MemoryStream();
                        img.Save(stm, System.Drawing.Imaging.ImageFormat.Jpeg);
                        AddImgToExcel(excelFile, stm, img.Width, img.Height, ref nMaxColWidth);
                        stm.Close();
                        stm.Dispose();
                    }
                    catch
                    {
                    }
                }

            }
        }
    }
}
