/*
 * Turns input files into PDF files and reports on the work through an INI file. One constructor
 * puts every frame of one or more image files onto the pages of a single PDF. The other opens an
 * office file and splits the requested page range on ';'. For each part it calls the spreadsheet,
 * slide or word-processing converter, which fills the shared pdfoutFile and, for the "file2pdf"
 * task, watermarks or saves it. Progress, output paths and the output count go to the INI sections
 * "progress" and "outputfiles". Caught errors are passed to writelog with errlog.txt beside the
 * executable instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Aspose.Pdf;
using PubMethod;
using PDFwatermark;
using Aspose.Cells.Rendering;
using Aspose.Cells;

namespace PubOperate
{
    /// <summary>
    /// The work starts in the constructors; the converter methods are internal and share pdfoutFile
    /// and intResult with them.
    /// </summary>
    public class ToPdf
	{
        /// <summary>
        /// Stays 0 until a step sets it. A caught error, an unopened file or an image run that made
        /// no pages sets -1; an applied watermark stores the value PdfWatermark.WaterMark returns.
        /// </summary>
        public int intResult = 0;
        /// <summary>
        /// Page sink for the office converters. The second constructor replaces it for each range,
        /// and the converters dispose it after saving in the "file2pdf" task, so it must be
        /// replaced before it is used again.
        /// </summary>
        public Document pdfoutFile = new Document();

        #region 两个不同的类型的构造函数
        public ToPdf()
        {
        }
        /// <summary>
        /// Image path: filesPath lists files separated by '|', and each entry may carry a rotation
        /// that AnalyzeRotateInfoSplitStr splits off at '?'. Every frame of every readable image
        /// becomes one page of one PDF. The PDF is named after strOutFileName, or after the first
        /// listed file when that is empty. strPageInfo, split on ':', chooses page size,
        /// orientation and fit. taskType, pageRange and fileExt are not read here.
        /// </summary>
        public ToPdf(string taskType, string filesPath, string outPath, string iniPath, string pageRange, string tempFolder, string fileExt, int waterType, string waterCon, string strImgCompress, string strOutFileName, string strPageInfo, int progStart = 0, int progEnd = 100)
        {
            pdfoutFile = new Document();
            // Null becomes empty so that the Split below has a string to work on.
            if (String.IsNullOrEmpty(filesPath))
            {
                filesPath = string.Empty;
            }
            Document pdfFile = null;
            int pageNum = 0;
            // DPI ceilings used for compression, 96 by default. They are declared outside the file
            // loop and only changed by the large-image branch. Once a frame over 5000 pixels sets
            // them to 72 or 200, later frames and files are compared against that value too.
            float horizontalResolution = 96;
            float verticalResolution = 96;
            try
            {
                pdfFile = new Document();
                string[] filePathArray = filesPath.Split('|');
                for (int i = 0; i < filePathArray.Length; i++)
                {
                    string strFilePath = filePathArray[i];
                    string strFname = string.Empty;
                    int rotate = 0;
                    // The parsed rotation is applied by BitmapFlip to every frame of this file.
                    pubMethod.AnalyzeRotateInfoSplitStr(strFilePath, '?', ref strFname, ref rotate);
                    if (!String.IsNullOrEmpty(strFname))
                    {
                        string file_name_without_ext = Path.GetFileNameWithoutExtension(strFname);
                        if (string.IsNullOrEmpty(strOutFileName))
                        {
                            strOutFileName = file_name_without_ext;
                        }

                        MemoryStream memoryStream = null;
                        ImageStamp imgStamp = null;
                        System.Drawing.Bitmap ObjBitmap = null;
                        System.Drawing.Bitmap newBmp = null;
                        int intWidth = 0;             //pdf页设置宽度，单位 1/72(inch)
                        int intHeight = 0;             //pdf页设置高度，单位 1/72(inch)
                        Page pdfpage = null;
                        bool boolCompress = false;
                        bool boolWHCompress = false;
                        // Pixel edge above which a frame is shrunk even when strImgCompress is not
                        // "1".
                        int boundSize = 5000;
                        System.Drawing.Image img;
                        try
                        {
                            img = System.Drawing.Image.FromFile(strFname);
                        }
                        catch
                        {
                            // A file that is not an image is skipped; the other files still make
                            // their pages.
                            continue;
                        }
                        // Multi-frame images such as multi-page TIFFs are walked along their first
                        // frame dimension; a single-frame image gives a count of 1.
                        System.Drawing.Imaging.FrameDimension frameDimension = new System.Drawing.Imaging.FrameDimension((Guid)img.FrameDimensionsList.GetValue(0));
                        int frameNum = img.GetFrameCount(frameDimension);
                        for (int ii = 0; ii < frameNum; ii++)
                        {
                            try
                            {
                                // The page is added before the frame is drawn, so a later failure
                                // must delete it again; the inner catch removes the last page for
                                // that reason.
                                pdfpage = pdfFile.Pages.Add();
                                if (pdfpage == null)
                                {
                                    continue;
                                }

                                img.SelectActiveFrame(frameDimension, ii);
                                ObjBitmap = new System.Drawing.Bitmap(img);

                                if (ObjBitmap == null)
                                {
                                    continue;
                                }

                                //旋转角度
                                pubMethod.BitmapFlip(ObjBitmap, rotate, ref newBmp);
                                // BitmapFlip writes the turned result into newBmp, so the source
                                // copy can be released at once; all later sizing reads newBmp.
                                ObjBitmap.Dispose();
                                intWidth = newBmp.Width;
                                intHeight = newBmp.Height;

                                // DPI compression applies only when strImgCompress is "1" and
                                // either axis is above the current ceiling, for example a 300 DPI
                                // scan against 96.
                                boolCompress = "1" == strImgCompress && (newBmp.VerticalResolution > verticalResolution || newBmp.HorizontalResolution > horizontalResolution);
                                // Worked example: a 6000x4000 frame at 300 DPI exceeds 5000.
                                // Because its vertical DPI is over 299, the ceiling becomes 200. A
                                // 72 DPI frame of the same size gets 72 and keeps its pixel size,
                                // since its DPI is not above the ceiling.
                                if (intWidth > boundSize || intHeight > boundSize)
                                {
                                    boolWHCompress = true;
                                    horizontalResolution = 72;
                                    verticalResolution = 72;
                                    if (newBmp.VerticalResolution > 299)
                                    {
                                        horizontalResolution = 200;
                                        verticalResolution = 200;
                                    }
                                }

                                if (boolCompress || boolWHCompress)
                                {
                                    // Physical size in inches; multiplying it by the ceiling gives
                                    // the new pixel count. At 300 DPI with a 200 ceiling,
                                    // 6000x4000 is 20 x 13.33 in, which becomes 4000 x 2666
                                    // pixels. An axis already at or under the ceiling keeps its
                                    // pixel count.
                                    double dblWidth = (double)newBmp.Width / newBmp.HorizontalResolution;
                                    double dblHeight = (double)newBmp.Height / newBmp.VerticalResolution;

                                    if (newBmp.VerticalResolution > verticalResolution && dblHeight > 0)
                                    {
                                        intHeight = (int)(dblHeight * verticalResolution);
                                    }

                                    if (newBmp.HorizontalResolution > horizontalResolution && dblWidth > 0)
                                    {
                                        intWidth = (int)(dblWidth * horizontalResolution);
                                    }
                                }

                                // The frame is redrawn into a 24-bit RGB bitmap of the target size
                                // and saved as JPEG into memoryStream, which the stamp then reads.
                                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(intWidth, intHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                                {
                                    // When only the size was reduced, the bitmap keeps the source
                                    // DPI. With DPI compression, each axis is capped at the
                                    // ceiling.
                                    if (boolCompress)
                                    {
                                        bitmap.SetResolution(newBmp.HorizontalResolution > horizontalResolution ? horizontalResolution : newBmp.HorizontalResolution,
                                                        newBmp.VerticalResolution > verticalResolution ? verticalResolution : newBmp.VerticalResolution);
                                    }
                                    else
                                    {
                                        bitmap.SetResolution(newBmp.HorizontalResolution, newBmp.VerticalResolution);
                                    }

                                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                                    {
                                        memoryStream = new MemoryStream();
                                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                        // The source rectangle is the whole of newBmp and the
                                        // destination the whole new bitmap, so the resample
                                        // stretches to exactly intWidth x intHeight.
                                        graphics.DrawImage(newBmp, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, newBmp.Width, newBmp.Height, System.Drawing.GraphicsUnit.Pixel);
                                        bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        imgStamp = new ImageStamp(memoryStream);
                                    }
                                }
                            }
                            catch
                            {
                                // If redrawing fails, the file is stamped directly from disk at
                                // its pixel size. If that also fails, the frame's page is removed
                                // and progress still advances.
                                try
                                {
                                    imgStamp = new ImageStamp(strFname);
                                    intWidth = newBmp.Width;
                                    intHeight = newBmp.Height;
                                }
                                #region 格式不支持
                                catch
                                {
                                    // Page numbers are 1-based, so Count is the page added for
                                    // this frame.
                                    pdfFile.Pages.Delete(new int[] { pdfFile.Pages.Count });
                                    if (newBmp != null)
                                    {
                                        newBmp.Dispose();
                                    }
                                    if (memoryStream != null)
                                    {
                                        memoryStream.Close();
                                        memoryStream.Dispose();
                                    }
                                    // Progress per file is
                                    // (i+1)*(progEnd-progStart-1)/count+progStart in integer math.
                                    // With 0..100 and four files the first writes 24 and the last
                                    // 99, leaving 100 for the write after saving. It is written
                                    // once per frame, so a multi-frame file repeats the same
                                    // value.
                                    iniHelp.Write(iniPath, "progress", "progress", ((i + 1) * (progEnd - progStart - 1) / filePathArray.Length + progStart).ToString());
                                    pubMethod.memoryDispose(this);
                                    continue;
                                }
                                #endregion
                            }

                            //页尺寸
                            string setStyle = string.Empty;
                            string orientation = string.Empty;
                            string isFullScale = string.Empty;
                            // Style "0" is A4 and "1" is A3 in points (595x842 and 842x1191),
                            // swapped when orientation is "1". Any other style keeps the page at
                            // the frame's pixel size as computed above.
                            pubMethod.AnalyzePageInfoSplitStr(strPageInfo, ':', ref setStyle, ref orientation, ref isFullScale);
                            if (setStyle == "0")
                            {
                                intWidth = 595;
                                intHeight = 842;
                                if (orientation == "1")
                                {
                                    intWidth = 842;
                                    intHeight = 595;
                                }
                            }
                            else if (setStyle == "1")
                            {
                                intWidth = 842;
                                intHeight = 1191;
                                if (orientation == "1")
                                {
                                    intWidth = 1191;
                                    intHeight = 842;
                                }
                            }
                            // The stamp starts out filling the whole page; the fit step and the
                            // small-image check below may shrink it.
                            imgStamp.Background = true;
                            imgStamp.XIndent = 0;
                            imgStamp.YIndent = 0;
                            imgStamp.Width = intWidth;
                            imgStamp.Height = intHeight;

                            // Keeps the aspect ratio inside a fixed page. A 1200x800 frame (ratio
                            // 1.5) on portrait A4 (ratio 0.707) is the wider of the two, so it
                            // spans 595 wide and 396.7 high. With isFullScale "1" both shrink by
                            // 0.9, to 535.5 x 357.
                            if (setStyle == "0" || setStyle == "1")
                            {
                                double scaleRate = 1;
                                if (isFullScale == "1")
                                {
                                    scaleRate = 0.9;
                                }
                                double imgRadio = (double)newBmp.Width / newBmp.Height;
                                double pageRadio = (double)intWidth / intHeight;
                                if (imgRadio > pageRadio)
                                {
                                    imgStamp.Width = intWidth * scaleRate;
                                    imgStamp.Height = intWidth / imgRadio * scaleRate;
                                }
                                else
                                {
                                    imgStamp.Width = intHeight * imgRadio * scaleRate;
                                    imgStamp.Height = intHeight * scaleRate;
                                }
                            }

                            //如果原图够小，则不缩放
                            if (intWidth >= newBmp.Width && intHeight >= newBmp.Height)
                            {
                                // The test compares against newBmp, not the redrawn size. For a
                                // frame shrunk without a fixed style the test fails and the stamp
                                // keeps the reduced page size; an unshrunk frame passes and is
                                // stamped at its pixel count.
                                imgStamp.Width = newBmp.Width;
                                imgStamp.Height = newBmp.Height;
                            }
                            imgStamp.Opacity = 1;
                            imgStamp.HorizontalAlignment = HorizontalAlignment.Center;
                            imgStamp.VerticalAlignment = VerticalAlignment.Center;
                            pdfpage.PageInfo.Margin.Bottom = 0;
                            pdfpage.PageInfo.Margin.Top = 0;
                            pdfpage.PageInfo.Margin.Left = 0;
                            pdfpage.PageInfo.Margin.Right = 0;
                            // Zero margins and a page size equal to the chosen box keep the
                            // centred stamp inside the page edges.
                            pdfpage.SetPageSize(intWidth, intHeight);
                            //讲图片增加到PDF中
                            pdfpage.AddStamp(imgStamp);
                            // Freeing each page after stamping keeps only one frame's resources
                            // alive. pageNum counts stamped pages and decides in finally whether
                            // anything is saved.
                            pdfpage.FreeMemory();

                            pageNum += 1;

                            if (newBmp != null)
                            {
                                newBmp.Dispose();
                            }
                            if (memoryStream != null)
                            {
                                memoryStream.Close();
                                memoryStream.Dispose();
                            }
                            iniHelp.Write(iniPath, "progress", "progress", ((i + 1) * (progEnd - progStart - 1) / filePathArray.Length + progStart).ToString());
                            pubMethod.memoryDispose(this);
                        }
                        img.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An uncaught error stops the loops, but finally still saves the pages made so
                // far.
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), System.DateTime.Now.ToString() + "：TOPDF：" + ex.Message + ex.StackTrace);
            }
            finally
            {
                // Output is written only when at least one page was stamped; otherwise intResult
                // is -1 and no output entries go to the INI.
                if (pageNum > 0)
                {
                    // The name is passed through ReplaceFileNameStr first. If that file exists, a
                    // random suffix from 1000 to 9998 is appended instead of overwriting it.
                    strOutFileName = pubMethod.ReplaceFileNameStr(strOutFileName);
                    string strOutFileNamePath = Path.Combine(outPath, strOutFileName + ".pdf");
                    if (File.Exists(strOutFileNamePath))
                    {
                        int randomNum = new Random().Next(1000, 9999);
                        strOutFileNamePath = Path.Combine(outPath, strOutFileName + "_" + randomNum.ToString() + ".pdf");
                    }
                    // With a watermark, PdfWatermark.WaterMark is given the output path and writes
                    // the file; its return value becomes intResult.
                    if (waterType >= 1 && !String.IsNullOrEmpty(waterCon))
                    {
                        intResult = PdfWatermark.WaterMark(pdfFile, waterType, waterCon, strOutFileNamePath, tempFolder);
                    }
                    else
                    {
                        pdfFile.Save(strOutFileNamePath);
                    }
                    // A single output is reported as file_0 with filecount 1, then progress 100
                    // marks completion.
                    iniHelp.Write(iniPath, "outputfiles", "file_0", strOutFileNamePath);
                    iniHelp.Write(iniPath, "outputfiles", "filecount", "1");
                    iniHelp.Write(iniPath, "progress", "progress", "100");
                }
                else
                {
                    intResult = -1;
                }
                // pdfFile is freed whether or not it was saved; this path does not use pdfoutFile.
                if (pdfFile != null)
                {
                    pdfFile.FreeMemory();
                    pdfFile.Dispose();
                }
                pubMethod.memoryDispose(this);
            }
        }

        /// <summary>
        /// Office path: filesPath is one document, opened by AsPoseFile with filePwd. pageRange is
        /// normalised by Fpagenum.strMergeNum and split on ';', and each part makes its own PDF. A
        /// single part is named name.pdf; several parts get name_&lt;part&gt;.pdf and are listed in
        /// the INI as file_0, file_1 and so on. strSplitPage affects only spreadsheets, and
        /// strExtendInfo "1" asks for ScanPdf output.
        /// </summary>
        public ToPdf(string taskType, string filesPath, string outPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd, int waterType, string waterCon, string strSplitPage, string strExtendInfo, int progStart = 0, int progEnd = 100)
        {
            pdfoutFile = new Document();
            try
            {
                bool bIsOpened = false;
                // bIsOpened comes back false when the file could not be opened. No output is
                // attempted then and the result is -1.
                AsPoseFile asFile = new AsPoseFile(filesPath, iniPath, filePwd, ref bIsOpened);

                if (bIsOpened)
                {
                    // A null range becomes empty and splits into one empty part. A single output
                    // is made and each converter then takes every page.
                    if (pageRange == null)
                    {
                        pageRange = String.Empty;
                    }
                    else
                    {
                        pageRange = Fpagenum.strMergeNum(pageRange);
                    }
                    string fname = pubMethod.ReplaceFileNameStr(Path.GetFileNameWithoutExtension(filesPath));
                    string[] tempPages = pageRange.Split(';');
                    string strOutFilePath = Path.Combine(outPath, fname);
                    for (int tn = 0; tn < tempPages.Length; tn++)
                    {
                        string strOutFileNamePath = string.Empty;
                        // Each part's text goes into the file name as it stands.
                        if (tempPages.Length > 1)
                        {
                            strOutFileNamePath = strOutFilePath + "_" + tempPages[tn] + ".pdf";
                        }
                        else
                        {
                            strOutFileNamePath = strOutFilePath + ".pdf";
                        }
                        if (File.Exists(strOutFileNamePath))
                        {
                            int randomNum = new Random().Next(1000, 9999);
                            strOutFileNamePath = Path.Combine(Path.GetDirectoryName(strOutFileNamePath), Path.GetFileNameWithoutExtension(strOutFileNamePath) + "_" + randomNum.ToString() + Path.GetExtension(strOutFileNamePath));
                        }

                        // 95 points above a base of 5 are shared out in integer math. Three parts
                        // get 5-36, 36-67 and 67-98; a single part gets 5-100, capped to 99 so
                        // that 100 is written only after all parts.
                        progStart = 95 / tempPages.Length * tn + 5;
                        progEnd = 95 / tempPages.Length * (tn + 1) + 5;
                        if (progEnd >= 100)
                        {
                            progEnd = 99;
                        }

                        // Each range starts a PDF of its own; PPTtoPDF and EXCELtoPDF add to pdfoutFile.
                        pdfoutFile = new Document();
                        // The first non-null of slides, spreadsheet or word document chooses the
                        // converter. The path is written to the INI whether or not the converter
                        // produced the file.
                        if (asFile.pptFile != null)
                        {
                            this.PPTtoPDF(taskType, asFile.pptFile, strOutFileNamePath, iniPath, tempPages[tn], tempFolder, fileExt, filePwd, progStart, progEnd, waterType, waterCon, strExtendInfo);
                        }
                        else if (asFile.excelFile != null)
                        {
                            this.EXCELtoPDF(taskType, asFile.excelFile, strOutFileNamePath, iniPath, tempPages[tn], tempFolder, fileExt, filePwd, progStart, progEnd, waterType, waterCon, strSplitPage, strExtendInfo);
                        }
                        else if (asFile.wordFile != null)
                        {
                            this.WORDtoPDF(taskType, asFile.wordFile, strOutFileNamePath, iniPath, tempPages[tn], tempFolder, fileExt, filePwd, progStart, progEnd, waterType, waterCon, strExtendInfo);
                        }
                        iniHelp.Write(iniPath, "outputfiles", "file_" + tn, strOutFileNamePath);
                    }
                    iniHelp.Write(iniPath, "outputfiles", "filecount", tempPages.Length.ToString());
                    // Errors while releasing are swallowed so that progress 100 is still written.
                    try
                    {
                        if (asFile.pdfFile != null)
                        {
                            asFile.pdfFile.FreeMemory();
                            asFile.pdfFile.Dispose();
                        }
                        if (asFile.pptFile != null)
                        {
                            asFile.pptFile.Dispose();
                        }
                        if (asFile.excelFile != null)
                        {
                            asFile.excelFile.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    iniHelp.Write(iniPath, "progress", "progress", "100");
                    pubMethod.memoryDispose(this);
                }
                else
                {
                    // -1 when AsPoseFile reports the file as not opened; the catch below also sets
                    // it.
                    intResult = -1;
                }
            }
            catch (System.Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), System.DateTime.Now.ToString() + "：TOPDF：" + ex.Message + ex.StackTrace);
                intResult = -1;
            }
        }
        #endregion

        #region Excel
        /// <summary>
        /// Excel转为PDF
        /// </summary>
        internal void EXCELtoPDF(string taskType, Aspose.Cells.Workbook excelFile, string outPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd, int progStart = 0, int progEnd = 100, int waterType = 0, string waterCon = null, string strSplitPage = "1", string strExtendInfo = "0")
        {
            // pageRange selects sheets, not printed pages. Fpagenum.GetPage turns it into 1-based
            // sheet numbers, and an empty result means every sheet.
            if (excelFile == null)
            {
                return;
            }
            try
            {
                int pageNum = excelFile.Worksheets.Count;
                if (pageNum == 0)
                {
                    return;
                }
                List<int> pageList = new List<int>();
                if (pageRange != null && pageRange.Length > 0)
                {
                    pageList = Fpagenum.GetPage(pageRange, pageNum);
                }
                if (pageList == null || pageList.Count < 1)
                {
                    pageList = new List<int>();
                    for (int c = 1; c <= pageNum; c++)
                    {
                        pageList.Add(c);
                    }
                }

                // With strSplitPage "1" each sheet renders as one PDF page. Otherwise sheets
                // paginate normally and all pages are later enlarged to the largest page size. All
                // columns of a sheet share one page width, and text that crosses cells is kept.
                Aspose.Cells.PdfSaveOptions option = new Aspose.Cells.PdfSaveOptions();
                option.OnePagePerSheet = strSplitPage == "1";
                option.OptimizationType = Aspose.Cells.Rendering.PdfOptimizationType.Standard;
                option.AllColumnsInOnePagePerSheet = true;
                option.TextCrossType = Aspose.Cells.TextCrossType.CrossKeep;
                // Every sheet, selected or not, is made visible, each used row grows by 10 height
                // units, and each used cell's style is read and set back. These edits stay on the
                // workbook object that later ranges reuse.
                for (int sheetIndex = 0; sheetIndex < pageNum; sheetIndex++)
                {
                    Worksheet sheet = excelFile.Worksheets[sheetIndex];
                    sheet.IsVisible = true;
                    for (int r = 0; r <= sheet.Cells.MaxRow; r++)
                    {
                        sheet.Cells.Rows[r].Height += 10;
                        for (int cIndex = 0; cIndex <= sheet.Cells.MaxColumn; cIndex++)
                        {
                            Aspose.Cells.Cell cell = sheet.Cells[r, cIndex];
                            Aspose.Cells.Style style = cell.GetStyle();
                            cell.SetStyle(style);
                        }
                    }
                }
                // Leaves only sheet pageList[0] (1-based) visible. With pageList [3,5] and six
                // sheets, indices 0-1 and 3-5 are hidden and index 2 stays shown. splitExcel makes
                // each listed sheet visible again as it copies it.
                if (pageList[0] > 1)
                {
                    for (int j = 0; j < pageList[0] - 1; j++)
                    {
                        excelFile.Worksheets[j].IsVisible = false;
                    }
                }
                for (int i = pageList[0]; i < excelFile.Worksheets.Count; i++)
                {
                    excelFile.Worksheets[i].IsVisible = false;
                }

                double maxPageWidth = 595;
                double maxPageHeight = 842;
                // One stream serves every split workbook; its Position is reset after each PDF is
                // read from it.
                MemoryStream tempMS = new MemoryStream();
                {
                    List<string> tempList = new List<string>();
                    // This folder holds SplitFile_n.xlsx and temp_k.pdf; only the "file2pdf"
                    // branch deletes it.
                    string tempFilePath = pubMethod.getTempWorkDir();
                    this.splitExcel(excelFile, tempFilePath, tempList, pageList);


                    // k follows pageList order, so temp_k.pdf holds the k-th selected sheet.
                    for (int k = 0; k < tempList.Count; k++)
                    {
                        Workbook tempBook = new Workbook(tempList[k]);
                        // The stream is cleared before each save in the inner loop, so the PDF
                        // reflects the last save.
                        for (int sheetIndex = 0; sheetIndex < tempBook.Worksheets.Count; sheetIndex++)
                        {
                            tempBook.Worksheets[sheetIndex].IsVisible = true;
                            tempMS.SetLength(0);
                            tempBook.Save(tempMS, option);
                        }

                        using (Document tempPdf = new Document(tempMS))
                        {
                            for (int j = 1; j <= tempPdf.Pages.Count; j++)
                            {
                                // Tracks the largest page seen, never below A4 portrait at 595x842
                                // points. It is used to even out page sizes when sheets are not
                                // one page each.
                                maxPageWidth = maxPageWidth > tempPdf.Pages[j].Rect.Width ? maxPageWidth : tempPdf.Pages[j].Rect.Width;
                                maxPageHeight = maxPageHeight > tempPdf.Pages[j].Rect.Height ? maxPageHeight : tempPdf.Pages[j].Rect.Height;
                            }
                            tempPdf.Save(Path.Combine(tempFilePath, string.Format("temp_{0}.pdf", k)));
                        }

                        tempMS.Position = 0;
                        tempBook.Dispose();
                        // Progress is (k+1)*(progEnd-progStart)/count+progStart; for 5-36 and
                        // three sheets it writes 15, 25 and 36.
                        iniHelp.Write(iniPath, "progress", "progress", (((k + 1) * (progEnd - progStart) / pageList.Count) + progStart).ToString());
                    }

                    if (taskType.ToLower() == "file2pdf")
                    {
                        // Temp PDFs are gathered in k order, the order of pageList.
                        var pdfList = Enumerable.Range(0, tempList.Count).Select(k => Path.Combine(tempFilePath, string.Format("temp_{0}.pdf", k)));
                        foreach (var temppath in pdfList)
                        {
                            Document pdfDocFile = new Document(temppath);
                            // Each temp PDF's pages are appended. Because pdfoutFile is new for
                            // each range, the output holds only that range's sheets.
                            pdfoutFile.Pages.Add(pdfDocFile.Pages);
                            pdfDocFile.Dispose();
                        }

                        if (strSplitPage != "1")
                        {
                            for (int i = 1; i <= pdfoutFile.Pages.Count; i++)
                            {
                                pdfoutFile.Pages[i].SetPageSize(maxPageWidth, maxPageHeight);
                            }
                        }

                        if ("1" == strExtendInfo)
                        {
                            // ToScanPdf returns a replacement document or null; on null the
                            // original pdfoutFile is kept.
                            var scanPdf = ScanPdf.ToScanPdf(pdfoutFile);
                            if (scanPdf != null)
                            {
                                pdfoutFile.FreeMemory();
                                pdfoutFile.Dispose();
                                pdfoutFile = scanPdf;
                            }
                        }

                        if (waterType > 0 && !String.IsNullOrEmpty(waterCon))
                        {
                            intResult = PdfWatermark.WaterMark(pdfoutFile, waterType, waterCon, outPath, tempFolder);
                        }
                        else
                        {
                            pdfoutFile.Save(outPath);
                        }
                        // pdfoutFile is disposed here, so the caller must assign a new Document
                        // before the next conversion, as the second constructor does.
                        pdfoutFile.FreeMemory();
                        pdfoutFile.Dispose();
                        pubMethod.DeleteFolder(tempFilePath);
                    }
                    else
                    {
                        // Outside "file2pdf" the pages stay in pdfoutFile, nothing is written to
                        // outPath and the temp folder is kept.
                        var pdfList = Enumerable.Range(0, tempList.Count).Select(k => Path.Combine(tempFilePath, string.Format("temp_{0}.pdf", k)));
                        foreach (var temppath in pdfList)
                        {
                            Document pdfDocFile = new Document(temppath);
                            pdfoutFile.Pages.Add(pdfDocFile.Pages);
                            pdfDocFile.Dispose();
                        }

                        if (strSplitPage != "1")
                        {
                            for (int i = 1; i <= pdfoutFile.Pages.Count; i++)
                            {
                                pdfoutFile.Pages[i].SetPageSize(maxPageWidth, maxPageHeight);
                            }
                        }
                    }
                }

                pubMethod.memoryDispose(this);
                // Written only on the path without an exception; on error the catch sets -1 and
                // progress keeps its last value.
                iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString());
            }
            catch (System.Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), System.DateTime.Now.ToString() + "：TOPDF：" + ex.Message + ex.StackTrace);
                intResult = -1;
            }
        }

        /// <summary>
        /// 拆分Excel
        /// </summary>
        internal void splitExcel(Aspose.Cells.Workbook workbook, string tempFolder, List<string> tempList, List<int> pageList)
        {
            // A splitcount of 1 makes each listed sheet its own workbook: for pageList entry 3,
            // begin and end are both index 2. end is capped at the last sheet index.
            int splitcount = 1;
            int sheetcount = workbook.Worksheets.Count;
            for (int j = 0; j < pageList.Count; j++)
            {
                int i = pageList[j] - 1;
                Aspose.Cells.Workbook splitBook = new Aspose.Cells.Workbook();
                int begin = i * splitcount;
                int end = Math.Min(begin + splitcount - 1, sheetcount - 1);
                for (int sheetStart = begin; sheetStart <= end; sheetStart++)
                {
                    var sheet = workbook.Worksheets[sheetStart];
                    sheet.IsVisible = true;
                    // Worksheets.Add returns the new sheet's index, and Copy fills that sheet from
                    // the source.
                    Aspose.Cells.Worksheet splitSheet = splitBook.Worksheets[splitBook.Worksheets.Add()];
                    splitSheet.Copy(sheet);
                    // The name is the first 20 characters of a fresh GUID string, so each copy
                    // gets its own name.
                    splitSheet.Name = Guid.NewGuid().ToString().Substring(0, 20);
                }
                // The file name uses the 1-based sheet number. tempList gets one path per pageList
                // entry, in the same order.
                string temppath = Path.Combine(tempFolder, string.Format("SplitFile_{0}.xlsx", i + 1));
                splitBook.Save(temppath, Aspose.Cells.SaveFormat.Xlsx);
                tempList.Add(temppath);
                splitBook.Dispose();
            }
            // The source workbook is left open: every page range of the caller splits it again.
        }
        #endregion

        #region PPT
        /// <summary>
        /// PPT文件转为pdf
        /// </summary>
        internal void PPTtoPDF(string taskType, Aspose.Slides.Presentation pptFile, string fileOutPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd, int progStart = 0, int progEnd = 100, int waterType = 0, string waterCon = null, string strExtendInfo = "0")
        {
            if (pptFile == null)
            {
                return;
            }
            try
            {
                // The slide count bounds the range; an empty or unusable range means every slide,
                // numbered from 1.
                int pageNum = pptFile.Slides.Count;
                if (pageNum == 0)
                {
                    return;
                }
                List<int> pageList = new List<int>();
                if (pageRange != null && pageRange.Length > 0)
                {
                    pageList = Fpagenum.GetPage(pageRange, pageNum);
                }
                if (pageList == null || pageList.Count < 1)
                {
                    pageList = new List<int>();
                    for (int c = 1; c <= pageNum; c++)
                    {
                        pageList.Add(c);
                    }
                }

                // Slide size is read once and handed only to the watermark call in this converter.
                float wPoints = pptFile.SlideSize.Size.Width;
                float hPoints = pptFile.SlideSize.Size.Height;
                for (int i = 0; i < pageList.Count; i++)
                {
                    try
                    {
                        MemoryStream stream = new MemoryStream();
                        // Each selected slide is exported alone to its own PDF stream and its
                        // pages are appended. The numbers from pageList are passed as they are.
                        int[] pageIndeces = { pageList[i] };
                        pptFile.Save(stream, pageIndeces, Aspose.Slides.Export.SaveFormat.Pdf);
                        pdfoutFile.Pages.Add(new Document(stream).Pages);
                    }
                    catch
                    {
                        // A failed slide adds a blank page, so later slides keep their positions
                        // in the output.
                        pdfoutFile.Pages.Add(new Document().Pages.Add());
                    }
                    // For a range 5-99 with 10 slides, the first slide writes 94*1/10+5 = 14.
                    iniHelp.Write(iniPath, "progress", "progress", ((progEnd - progStart) * (i + 1) / pageList.Count + progStart).ToString());
                }

                // Only "file2pdf" saves. This comparison is case-sensitive, while the spreadsheet
                // path lowers the task name first.
                if (taskType == "file2pdf")
                {
                    if ("1" == strExtendInfo)
                    {
                        var scanPdf = ScanPdf.ToScanPdf(pdfoutFile);
                        if (scanPdf != null)
                        {
                            pdfoutFile.FreeMemory();
                            pdfoutFile.Dispose();
                            pdfoutFile = scanPdf;
                        }
                    }

                    if (waterType > 0 && !String.IsNullOrEmpty(waterCon))
                    {
                        intResult = PdfWatermark.WaterMark(pdfoutFile, waterType, waterCon, fileOutPath, tempFolder, wPoints, hPoints);
                    }
                    else
                    {
                        pdfoutFile.Save(fileOutPath);
                    }
                    pdfoutFile.FreeMemory();
                    pdfoutFile.Dispose();
                }
                iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString());
                pubMethod.memoryDispose(this);
            }
            catch (System.Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), System.DateTime.Now.ToString() + "：TOPDF：" + ex.Message + ex.StackTrace);
                intResult = -1;
            }
        }
        #endregion

        #region WORD
        /// <summary>
        /// Renders the whole document to a PDF in memory, with every font embedded and JPEG images
        /// at quality 100. It then deletes the pages named by the list built from pageRange,
        /// instead of exporting page by page as the slide and spreadsheet converters do.
        /// </summary>
        internal void WORDtoPDF(string taskType, Aspose.Words.Document wordFile, string fileOutPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd, int progStart = 0, int progEnd = 100, int waterType = 0, string waterCon = null, string strExtendInfo = "0")
        {
            if (wordFile == null)
            {
                return;
            }
            try
            {
                int pageNum = wordFile.PageCount;
                if (pageNum == 0)
                {
                    return;
                }
                Aspose.Words.Saving.PdfSaveOptions option = new Aspose.Words.Saving.PdfSaveOptions()
                {
                    JpegQuality = 100,
                    SaveFormat = Aspose.Words.SaveFormat.Pdf,
                    Compliance = Aspose.Words.Saving.PdfCompliance.Pdf17,
                    CreateNoteHyperlinks = true,
                    ExportDocumentStructure = true,
                    FontEmbeddingMode = Aspose.Words.Saving.PdfFontEmbeddingMode.EmbedAll,
                    ImageCompression = Aspose.Words.Saving.PdfImageCompression.Jpeg,
                    TextCompression = Aspose.Words.Saving.PdfTextCompression.None
                };
                // pageRange passes through numberDeduction with the page count before GetPage. The
                // resulting numbers are the pages deleted below, so an empty result keeps every
                // page.
                string pageList = string.Empty;
                if (pageRange != null && pageRange.Length > 0)
                {
                    pageList = Fpagenum.numberDeduction(pageRange, pageNum);
                }
                List<int> pagerangeList = new List<int>();
                if (!string.IsNullOrEmpty(pageList))
                {
                    pagerangeList = Fpagenum.GetPage(pageList, pageNum);
                }
                MemoryStream pdfStream = new MemoryStream();
                wordFile.Save(pdfStream, option);
                // pdfoutFile is replaced by the rendered document at this point. The stream is
                // closed only in the "file2pdf" branch.
                pdfoutFile = new Aspose.Pdf.Document(pdfStream);
                pdfStream.Flush();

                
                // Halfway mark, (progEnd-progStart)/2+progStart; for 5-99 it writes 52.
                iniHelp.Write(iniPath, "progress", "progress", ((progEnd - progStart) / 2 + progStart).ToString());
                if (pagerangeList != null && pagerangeList.Count > 0)
                {
                    pdfoutFile.Pages.Delete(pagerangeList.ToArray());
                }
                if (taskType == "file2pdf")
                {
                    if ("1" == strExtendInfo)
                    {
                        var scanPdf = ScanPdf.ToScanPdf(pdfoutFile);
                        if (scanPdf != null)
                        {
                            pdfoutFile.FreeMemory();
                            pdfoutFile.Dispose();
                            pdfoutFile = scanPdf;
                        }
                    }

                    if (waterType > 0 && !String.IsNullOrEmpty(waterCon))
                    {
                        intResult = PdfWatermark.WaterMark(pdfoutFile, waterType, waterCon, fileOutPath, tempFolder);
                    }
                    else
                    {
                        pdfoutFile.Save(fileOutPath);
                    }
                    pdfoutFile.FreeMemory();
                    pdfoutFile.Dispose();

                    pdfStream.Close();
                    pdfStream.Dispose();
                }
                pubMethod.memoryDispose(this);
                iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString());
            }
            catch (System.Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), System.DateTime.Now.ToString() + "：TOPDF：" + ex.Message + ex.StackTrace);
                intResult = -1;
            }
        }

        /// <summary>
        /// Rasterised variant: each selected page is rendered to a JPEG at 150 DPI and stamped as a
        /// full-page background, so the output pages hold images only.
        /// </summary>
        internal void WORDtoScanPDF(string taskType, Aspose.Words.Document wordFile, string fileOutPath, string iniPath, string pageRange, string tempFolder, string filePwd, int progStart = 0, int progEnd = 100, int waterType = 0, string waterCon = null)
        {
            if (wordFile == null)
            {
                return;
            }
            try
            {
                int pageNum = wordFile.PageCount;
                if (pageNum == 0)
                {
                    return;
                }
                // Unlike WORDtoPDF, pageRange goes straight to GetPage; an empty result means
                // every page.
                List<int> pageList = Fpagenum.GetPage(pageRange, pageNum);
                if (pageList == null || pageList.Count < 1)
                {
                    pageList = new List<int>();
                    for (int c = 1; c <= pageNum; c++)
                    {
                        pageList.Add(c);
                    }
                }

                Aspose.Words.Saving.ImageSaveOptions option = new Aspose.Words.Saving.ImageSaveOptions(Aspose.Words.SaveFormat.Jpeg);
                option.Resolution = 150;
                option.JpegQuality = 100;
                pdfoutFile = new Aspose.Pdf.Document();
                int sum = pageList.Count;
                for (int i = 0; i < sum; i++)
                {
                    try
                    {
                        // The page is added first. If rendering fails, the empty catch leaves it
                        // blank, so the page count still equals the selection.
                        Page pdfpage = pdfoutFile.Pages.Add();

                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        // PageSet takes the 0-based index of the 1-based page.
                        option.PageSet = new Aspose.Words.Saving.PageSet(pageList[i] - 1);
                        // With PageSet set, Save writes one page's JPEG into ms. The same stream
                        // feeds the Bitmap used for measuring and the stamp.
                        wordFile.Save(ms, option);

                        System.Drawing.Bitmap img = new System.Drawing.Bitmap(ms);
                        ImageStamp imgStamp = new ImageStamp(ms);
                        imgStamp.Background = true;
                        imgStamp.XIndent = 0;
                        imgStamp.YIndent = 0;
                        imgStamp.Width = img.Width;
                        imgStamp.Height = img.Height;
                        imgStamp.Opacity = 1;
                        pdfpage.PageInfo.Margin.Bottom = 0;
                        pdfpage.PageInfo.Margin.Top = 0;
                        pdfpage.PageInfo.Margin.Left = 0;
                        pdfpage.PageInfo.Margin.Right = 0;
                        // The page size in points equals the image's pixel count. At 150 DPI an A4
                        // page of 8.27 x 11.69 in becomes about 1240 x 1754 points.
                        pdfpage.SetPageSize(img.Width, img.Height);
                        img.Dispose();
                        //讲图片增加到PDF中
                        pdfpage.AddStamp(imgStamp);
                        pdfpage.FreeMemory();
                    }
                    catch
                    {
                    }
                }
                // Only a halfway value is written during rasterising; the loop does not report
                // progress per page.
                iniHelp.Write(iniPath, "progress", "progress", ((progEnd - progStart) / 2 + progStart).ToString());
                if (taskType == "file2pdf")
                {
                    if (waterType > 0 && !String.IsNullOrEmpty(waterCon))
                    {
                        intResult = PdfWatermark.WaterMark(pdfoutFile, waterType, waterCon, fileOutPath, tempFolder);
                    }
                    else
                    {
                        pdfoutFile.Save(fileOutPath);
                    }
                    pdfoutFile.FreeMemory();
                    pdfoutFile.Dispose();
                }
                pubMethod.memoryDispose(this);
                iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString());
            }
            catch (System.Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), System.DateTime.Now.ToString() + "：TOPDF：" + ex.Message + ex.StackTrace);
                intResult = -1;
            }
        }
        #endregion


	}
}
