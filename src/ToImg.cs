/*
 * Renders the pages of an opened file as image files and records each output path and the progress
 * in an INI file. The input can be a PDF, a file that ToPdf first converts to PDF, or an
 * Aspose.Cells workbook whose sheets are rendered directly. The constructor does all the work: it
 * splits the page range into ';'-separated groups and, for each group, either renders PDF pages
 * with PDFCIMG, converts the group to PDF and renders that, or calls ExcelToImg. PDFCIMG and
 * ExcelToImg share nFileStart and nFileCount with the constructor so that file_N keys keep
 * counting across groups. The constructor, PDFCIMG and ExcelToImg report success or failure
 * through intResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PubMethod;
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using Aspose.Cells;
using Aspose.Cells.Rendering;
using Rectangle = Aspose.Pdf.Rectangle;
using System.Drawing;
using System.Drawing.Imaging;
using PDFwatermarkMethod;
using System.Diagnostics;


namespace PubOperate
{
    /// <summary>
    /// All work happens in the constructor, so a caller builds an instance and then reads
    /// intResult; the internal methods can also be called on their own.
    /// </summary>
    public class ToImg
    {
        /// <summary>
        /// 0 after PDFCIMG, ExcelToImg or GetCompressSize finishes its work, -1 when one of them
        /// finds no pages, when the input file does not open, or when the constructor catches an
        /// exception.
        /// </summary>
        public int intResult;
        // PDFCIMG and ExcelToImg list their images as file_N from nFileStart on, and leave in
        // nFileCount how many they rendered, so the entries run on across page-range groups.
        int nFileStart;
        int nFileCount;

        /// <summary>
        /// Kind is parsed as an integer, and for workbooks the value 3 selects the convert-to-PDF
        /// route. hasImgWater "1" stamps the PDF image watermark, and isLongPic "1" stitches each
        /// group into long pictures or one GIF. progStart and progEnd are recomputed per group in
        /// normal mode, but long-picture mode uses the values passed in.
        /// </summary>
        public ToImg(string taskType, string filesPath, string outPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd, string Quality, string Kind,
            int nWatermark, string strWatermarkPath, bool bImgMerge, string hasImgWater, string isLongPic, int progStart = 5, int progEnd = 100)
        {
            string strOutImgFolder = string.Empty;
            try
            {
                // An empty Kind counts as 0, but any other non-numeric text makes Int32.Parse
                // throw, which the outer catch turns into intResult = -1.
                if (Kind == "")
                {
                    Kind = "0";
                }
                int rotate = Int32.Parse(Kind);
                // A null range becomes empty and skips strMergeNum. Any other range goes through
                // Fpagenum.strMergeNum before being split into groups.
                if (pageRange == null)
                {
                    pageRange = string.Empty;
                }
                else
                {
                    pageRange = Fpagenum.strMergeNum(pageRange, true);
                }

                // strExt is not read again in this method.
                string strExt = Path.GetExtension(filesPath).ToLower();

                bool bIsOpened = false;
                // AsPoseFile opens the file with the INI path and password and reports through
                // bIsOpened; when that stays false, nothing is rendered and intResult becomes -1.
                AsPoseFile asFile = new AsPoseFile(filesPath, iniPath, filePwd, ref bIsOpened);


                if (bIsOpened)
                {
                    // pubMethod.ReplaceFileNameStr is applied to the input's bare name, and the
                    // result names the output folder and the image files.
                    string strInFileOnlyName = pubMethod.ReplaceFileNameStr(Path.GetFileNameWithoutExtension(filesPath));
                    // An empty range splits into one empty group. The renderers fall back to every
                    // page when Fpagenum.GetPage gives them no numbers, so an empty group means
                    // the whole file.
                    string[] arrPageNums = pageRange.Split(';');
                    // Running total of output entries across all groups. It becomes each group's
                    // nFileStart and, at the end, the filecount value.
                    int nFileNum = 0;
                    // The branch is chosen by the file that was opened. The Word, slides and
                    // workbook branches leave each group's PDF in asFile.pdfFile.
                    bool bIsPdf = asFile.pdfFile != null;

                    string strImgPath = "";
                    for (int i = 0; i < arrPageNums.Length; i++)
                    {
                        // A long picture or GIF is made per group; with several groups each one is
                        // named with its group's number, and its file_N entries follow the
                        // previous group's.
                        string strLongPicPath = arrPageNums.Length > 1 ? outPath + "_" + (i + 1) : outPath;
                        // Normal mode gets a fresh output folder per group. Long-picture mode
                        // writes straight to paths built from outPath and never sets
                        // strOutImgFolder.
                        if (isLongPic != "1")
                        {
                            strOutImgFolder = string.Empty;
                            if (GlobalVariable.bIsOverseas)
                            {
                                // The folder name is built from the input name, with one pattern
                                // for overseas builds and another for the rest, and
                                // pubMethod.SubFilePathStr is given the limits 0 and 230.
                                strOutImgFolder = pubMethod.SubFilePathStr(outPath, "ObmeRex PDF Converter_" + strInFileOnlyName + "_ToImage", 0, 230);
                            }
                            else
                            {
                                strOutImgFolder = pubMethod.SubFilePathStr(outPath, (strInFileOnlyName + "_" + GlobalVariable.strTaskName.ToUpper() + "_" + GlobalVariable.strProductName), 0, 230);
                            }
                            // If the folder already exists, for example from the previous group, a
                            // random four-digit suffix (1000 to 9998) is added instead of writing
                            // into it.
                            if (Directory.Exists(strOutImgFolder))
                            {
                                int intRandom = new Random().Next(1000, 9999);
                                if (GlobalVariable.bIsOverseas)
                                {
                                    strOutImgFolder = pubMethod.SubFilePathStr(outPath, "ObmeRex PDF Converter_" + strInFileOnlyName, 0, 230) + "_" + intRandom.ToString() + "_ToImage";
                                }
                                else
                                {
                                    strOutImgFolder = pubMethod.SubFilePathStr(outPath, (strInFileOnlyName + "_" + GlobalVariable.strTaskName.ToUpper() + "_" + GlobalVariable.strProductName), 0, 230) + "_" + intRandom.ToString();
                                }
                            }
                            if (!Directory.Exists(strOutImgFolder))
                            {
                                Directory.CreateDirectory(strOutImgFolder);
                            }
                            // Progress runs from 5 up to 99 in equal integer slices per group.
                            // With three groups, 95 / 3 = 31, so the groups get 5–36, 36–67 and
                            // 67–98. A single group gets 5–100, which is capped to 99 so that 100
                            // is written only after cleanup.
                            progStart = 95 / arrPageNums.Length * i + 5;
                            progEnd = 95 / arrPageNums.Length * (i + 1) + 5;
                            if (progEnd > 99)
                            {
                                progEnd = 99;
                            }

                            // Base path of the group's images. PDFCIMG and ExcelToImg append _page
                            // and the extension to it.
                            strImgPath = pubMethod.SubFilePathStr(strOutImgFolder, strInFileOnlyName, 1, 250);
                            // The first file_N key this group writes continues after the previous
                            // group's entries, for example file_4 when the first group produced
                            // four images.
                            nFileStart = nFileNum;
                        }
                        if (bIsPdf)
                        {
                            //添加PDF图片水印
                            // pageRange holds every group's pages, so it is stamped once, at the
                            // first group.
                            if (hasImgWater == "1" && i == 0)
                            {
                                // The watermark settings are fixed strings, and the image is a
                                // file in the application's base directory.
                                string waterImgPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDF水印.png");
                                string rowCount = "5";
                                string tileOpacity = "80";
                                string rotation = "0";
                                string scale = "80";
                                string startPageIndex = "1";
                                PDFwatermarkMethod.Program.addPdfWaterImage(asFile.pdfFile, pageRange, waterImgPath, rowCount, tileOpacity, rotation, scale, startPageIndex);
                            }
                            if (isLongPic == "1")
                            {
                                // Each long-picture group renders into TEMP under the base
                                // directory. The subfolder name combines a timestamp with
                                // outPath's file name, so repeated runs do not collide.
                                string tempFolderPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TEMP");
                                string tempFolderPath1 = System.IO.Path.Combine(tempFolderPath, pubMethod.GetTimeStamp() + Path.GetFileName(outPath));
                                // tempOutputFolder is never created as a directory. It is handed
                                // to PDFCIMG as the INI path, so the per-page file_N entries go
                                // there, and ToLongPic.getIniFiles later receives the same path.
                                string tempOutputFolder = System.IO.Path.Combine(tempFolderPath1, pubMethod.GetTimeStamp() + Path.GetFileName(outPath));
                                if (!System.IO.Directory.Exists(tempFolderPath))
                                {
                                    System.IO.Directory.CreateDirectory(tempFolderPath);
                                }
                                if (!System.IO.Directory.Exists(tempFolderPath1))
                                {
                                    System.IO.Directory.CreateDirectory(tempFolderPath1);
                                }
                                // Pages render as JPEG named after "1.jpg" inside tempFolderPath1,
                                // for example 1.jpg_3.jpg for page 3, whatever the final extension
                                // will be.
                                PDFCIMG(asFile.pdfFile, System.IO.Path.Combine(tempFolderPath1, "1.jpg"), arrPageNums[i], tempOutputFolder, tempFolder, "jpg", filePwd,
                                   Quality, Kind, nWatermark, strWatermarkPath, bImgMerge, progStart, progEnd);
                                if (fileExt.ToLower() == "gif")
                                {
                                    // The GIF branch records only one output entry, "_0.gif"
                                    // appended to the group's path.
                                    ToLongPic.toGifWithFolder(Path.GetDirectoryName(ToLongPic.getIniFiles(tempOutputFolder)[0]), strLongPicPath);
                                    iniHelp.Write(iniPath, "outputfiles", "file_" + nFileNum, strLongPicPath + "_0.gif");
                                    nFileCount = 1;
                                }
                                else
                                {
                                    // toLongPicByPaths returns its outputs as one comma-separated
                                    // string, and each part becomes its own file_N entry.
                                    string path = ToLongPic.toLongPicByPaths(ToLongPic.getIniFiles(tempOutputFolder), strLongPicPath + ".jpg");
                                    int index = nFileNum;
                                    foreach (string item in path.Split(','))
                                    {
                                        string outFilePath = item;
                                        //重命名
                                        if (Path.GetExtension(item) != "." + fileExt)
                                        {
                                            // A long picture whose extension differs from the
                                            // requested one is renamed, for example x.jpg becomes
                                            // x.png. Only the name changes, not the image data.
                                            outFilePath = Path.Combine(Path.GetDirectoryName(item), Path.GetFileNameWithoutExtension(item) + "." + fileExt);
                                            pubMethod.RenameFile(item, outFilePath);
                                        }
                                        iniHelp.Write(iniPath, "outputfiles", "file_" + index, outFilePath);
                                        index++;
                                    }
                                    nFileCount = index - nFileNum;
                                }
                                // Removal of the temp folder, with the pages rendered into it, is
                                // best effort: an error is swallowed.
                                try
                                {
                                    if (Directory.Exists(tempFolderPath1))
                                    {
                                        Directory.Delete(tempFolderPath1, true);
                                    }
                                }
                                catch { };
                            }
                            else
                            {
                                // Normal PDF rendering writes file_N entries and progress straight
                                // into the task's INI file, starting at nFileStart.
                                PDFCIMG(asFile.pdfFile, strImgPath, arrPageNums[i], iniPath, tempFolder, fileExt, filePwd,
                                     Quality, Kind, nWatermark, strWatermarkPath, bImgMerge, progStart, progEnd);
                            }

                            // Marks the end of this group's progress slice even when PDFCIMG wrote
                            // intermediate values.
                            iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString());

                            // In normal mode PDFCIMG has set nFileCount to the number of pages it
                            // rendered for this group.
                            nFileNum += nFileCount;
                        }
                        else if (asFile.wordFile != null)
                        {
                            // Only the group's pages are converted, so the conversion's PDF holds
                            // just those pages. The first half of the group's progress slice goes
                            // to conversion; with 5–100 the midpoint is (100 - 5) / 2 + 5 = 52.
                            ToPdf objToPdf = new ToPdf();
                            objToPdf.WORDtoPDF(taskType, asFile.wordFile, string.Empty, iniPath, arrPageNums[i], tempFolder, fileExt, filePwd,
                                progStart, (progEnd - progStart) / 2 + progStart);
                            // The converted PDF replaces asFile.pdfFile. Because bIsPdf was fixed
                            // before the loop, later groups still come back to this branch and
                            // convert again.
                            asFile.pdfFile = objToPdf.pdfoutFile;
                            iniHelp.Write(iniPath, "progress", "progress", ((progEnd - progStart) / 2 + progStart).ToString());
                            //添加PDF图片水印
                            if (hasImgWater == "1")
                            {
                                string waterImgPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDF水印.png");
                                string rowCount = "5";
                                string tileOpacity = "80";
                                string rotation = "0";
                                string scale = "80";
                                string startPageIndex = "1";
                                // The group's PDF holds only its own pages, numbered from 1, so
                                // the watermark is given an empty range, as for slides and
                                // workbooks. The PDF branch stamps pageRange once.
                                PDFwatermarkMethod.Program.addPdfWaterImage(asFile.pdfFile, "", waterImgPath, rowCount, tileOpacity, rotation, scale, startPageIndex);
                            }
                            if (isLongPic == "1")
                            {
                                string tempFolderPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TEMP");
                                string tempFolderPath1 = System.IO.Path.Combine(tempFolderPath, pubMethod.GetTimeStamp() + Path.GetFileName(outPath));
                                string tempOutputFolder = System.IO.Path.Combine(tempFolderPath1, pubMethod.GetTimeStamp() + Path.GetFileName(outPath));
                                if (!System.IO.Directory.Exists(tempFolderPath))
                                {
                                    System.IO.Directory.CreateDirectory(tempFolderPath);
                                }
                                if (!System.IO.Directory.Exists(tempFolderPath1))
                                {
                                    System.IO.Directory.CreateDirectory(tempFolderPath1);
                                }
                                // The page range is empty because the converted PDF already
                                // contains exactly this group's pages.
                                PDFCIMG(asFile.pdfFile, System.IO.Path.Combine(tempFolderPath1, "1.jpg"), "", tempOutputFolder, tempFolder, "jpg", filePwd,
                                   Quality, Kind, nWatermark, strWatermarkPath, bImgMerge, progStart, progEnd);
                                if (fileExt.ToLower() == "gif")
                                {
                                    ToLongPic.toGifWithFolder(Path.GetDirectoryName(ToLongPic.getIniFiles(tempOutputFolder)[0]), strLongPicPath);
                                    iniHelp.Write(iniPath, "outputfiles", "file_" + nFileNum, strLongPicPath + "_0.gif");
                                    nFileCount = 1;
                                }
                                else
                                {
                                    string path = ToLongPic.toLongPicByPaths(ToLongPic.getIniFiles(tempOutputFolder), strLongPicPath + ".jpg");
                                    int index = nFileNum;
                                    foreach (string item in path.Split(','))
                                    {
                                        string outFilePath = item;
                                        //重命名
                                        if (Path.GetExtension(item) != "." + fileExt)
                                        {
                                            outFilePath = Path.Combine(Path.GetDirectoryName(item), Path.GetFileNameWithoutExtension(item) + "." + fileExt);
                                            pubMethod.RenameFile(item, outFilePath);
                                        }
                                        iniHelp.Write(iniPath, "outputfiles", "file_" + index, outFilePath);
                                        index++;
                                    }
                                    nFileCount = index - nFileNum;
                                }
                                try
                                {
                                    if (Directory.Exists(tempFolderPath1))
                                    {
                                        Directory.Delete(tempFolderPath1, true);
                                    }
                                }
                                catch (System.SystemException) { };
                            }
                            else
                            {
                                // Rendering takes the second half of the slice, from the midpoint
                                // to progEnd.
                                PDFCIMG(asFile.pdfFile, strImgPath, "", iniPath, tempFolder, fileExt, filePwd,
                                    Quality, Kind, nWatermark, strWatermarkPath, bImgMerge, (progEnd - progStart) / 2 + progStart, progEnd);
                            }
                            nFileNum += nFileCount;
                            iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString());
                        }
                        else if (asFile.pptFile != null)
                        {
                            // Same flow as the branch above: convert the group to PDF in the first
                            // half of the progress slice, optionally watermark it, then render or
                            // stitch all of its pages.
                            ToPdf objToPdf = new ToPdf();
                            objToPdf.PPTtoPDF(taskType, asFile.pptFile, string.Empty, iniPath, arrPageNums[i], tempFolder, fileExt, filePwd,
                                progStart, (progEnd - progStart) / 2 + progStart);
                            asFile.pdfFile = objToPdf.pdfoutFile;
                            //添加PDF图片水印
                            if (hasImgWater == "1")
                            {
                                string waterImgPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDF水印.png");
                                string rowCount = "5";
                                string tileOpacity = "80";
                                string rotation = "0";
                                string scale = "80";
                                string startPageIndex = "1";
                                PDFwatermarkMethod.Program.addPdfWaterImage(asFile.pdfFile, "", waterImgPath, rowCount, tileOpacity, rotation, scale, startPageIndex);
                            }
                            iniHelp.Write(iniPath, "progress", "progress", ((progEnd - progStart) / 2 + progStart).ToString());

                            if (isLongPic == "1")
                            {
                                string tempFolderPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TEMP");
                                string tempFolderPath1 = System.IO.Path.Combine(tempFolderPath, pubMethod.GetTimeStamp() + Path.GetFileName(outPath));
                                string tempOutputFolder = System.IO.Path.Combine(tempFolderPath1, pubMethod.GetTimeStamp() + Path.GetFileName(outPath));
                                if (!System.IO.Directory.Exists(tempFolderPath))
                                {
                                    System.IO.Directory.CreateDirectory(tempFolderPath);
                                }
                                if (!System.IO.Directory.Exists(tempFolderPath1))
                                {
                                    System.IO.Directory.CreateDirectory(tempFolderPath1);
                                }
                                PDFCIMG(asFile.pdfFile, System.IO.Path.Combine(tempFolderPath1, "1.jpg"), "", tempOutputFolder, tempFolder, "jpg", filePwd,
                                   Quality, Kind, nWatermark, strWatermarkPath, bImgMerge, progStart, progEnd);
                                if (fileExt.ToLower() == "gif")
                                {
                                    ToLongPic.toGifWithFolder(Path.GetDirectoryName(ToLongPic.getIniFiles(tempOutputFolder)[0]), strLongPicPath);
                                    iniHelp.Write(iniPath, "outputfiles", "file_" + nFileNum, strLongPicPath + "_0.gif");
                                    nFileCount = 1;
                                }
                                else
                                {
                                    string path = ToLongPic.toLongPicByPaths(ToLongPic.getIniFiles(tempOutputFolder), strLongPicPath + ".jpg");
                                    int index = nFileNum;
                                    foreach (string item in path.Split(','))
                                    {
                                        string outFilePath = item;
                                        //重命名
                                        if (Path.GetExtension(item) != "." + fileExt)
                                        {
                                            outFilePath = Path.Combine(Path.GetDirectoryName(item), Path.GetFileNameWithoutExtension(item) + "." + fileExt);
                                            pubMethod.RenameFile(item, outFilePath);
                                        }
                                        iniHelp.Write(iniPath, "outputfiles", "file_" + index, outFilePath);
                                        index++;
                                    }
                                    nFileCount = index - nFileNum;
                                }
                                try
                                {
                                    if (Directory.Exists(tempFolderPath1))
                                    {
                                        Directory.Delete(tempFolderPath1, true);
                                    }
                                }
                                catch { };
                            }
                            else
                            {
                                PDFCIMG(asFile.pdfFile, strImgPath, "", iniPath, tempFolder, fileExt, filePwd,
                                    Quality, Kind, nWatermark, strWatermarkPath, bImgMerge, (progEnd - progStart) / 2 + progStart, progEnd);
                            }

                            nFileNum += nFileCount;
                            iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString());
                        }
                        else if (asFile.excelFile != null)
                        {
                            // Kind 3 sends a workbook through PDF conversion, so PDF-only features
                            // such as the image watermark and the page devices apply. Any other
                            // value renders sheets directly and ignores hasImgWater and isLongPic.
                            if (rotate == 3)
                            {
                                ToPdf objToPdf = new ToPdf();
                                objToPdf.EXCELtoPDF(taskType, asFile.excelFile, string.Empty, iniPath, arrPageNums[i], tempFolder, fileExt, filePwd,
                                    progStart, (progEnd - progStart) / 2 + progStart);
                                asFile.pdfFile = objToPdf.pdfoutFile;
                                //添加PDF图片水印
                                if (hasImgWater == "1")
                                {
                                    string waterImgPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDF水印.png");
                                    string rowCount = "5";
                                    string tileOpacity = "80";
                                    string rotation = "0";
                                    string scale = "80";
                                    string startPageIndex = "1";
                                    PDFwatermarkMethod.Program.addPdfWaterImage(asFile.pdfFile, "", waterImgPath, rowCount, tileOpacity, rotation, scale, startPageIndex);
                                }
                                iniHelp.Write(iniPath, "progress", "progress", ((progEnd - progStart) / 2 + progStart).ToString());

                                if (isLongPic == "1")
                                {
                                    string tempFolderPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TEMP");
                                    string tempFolderPath1 = System.IO.Path.Combine(tempFolderPath, pubMethod.GetTimeStamp() + Path.GetFileName(outPath));
                                    string tempOutputFolder = System.IO.Path.Combine(tempFolderPath1, pubMethod.GetTimeStamp() + Path.GetFileName(outPath));
                                    if (!System.IO.Directory.Exists(tempFolderPath))
                                    {
                                        System.IO.Directory.CreateDirectory(tempFolderPath);
                                    }
                                    if (!System.IO.Directory.Exists(tempFolderPath1))
                                    {
                                        System.IO.Directory.CreateDirectory(tempFolderPath1);
                                    }
                                    PDFCIMG(asFile.pdfFile, System.IO.Path.Combine(tempFolderPath1, "1.jpg"), "", tempOutputFolder, tempFolder, "jpg", filePwd,
                                       Quality, Kind, nWatermark, strWatermarkPath, bImgMerge, progStart, progEnd);
                                    if (fileExt.ToLower() == "gif")
                                    {
                                        ToLongPic.toGifWithFolder(Path.GetDirectoryName(ToLongPic.getIniFiles(tempOutputFolder)[0]), strLongPicPath);
                                        iniHelp.Write(iniPath, "outputfiles", "file_" + nFileNum, strLongPicPath + "_0.gif");
                                        nFileCount = 1;
                                    }
                                    else
                                    {
                                        string path = ToLongPic.toLongPicByPaths(ToLongPic.getIniFiles(tempOutputFolder), strLongPicPath + ".jpg");
                                        int index = nFileNum;
                                        foreach (string item in path.Split(','))
                                        {
                                            string outFilePath = item;
                                            //重命名
                                            if (Path.GetExtension(item) != "." + fileExt)
                                            {
                                                outFilePath = Path.Combine(Path.GetDirectoryName(item), Path.GetFileNameWithoutExtension(item) + "." + fileExt);
                                                pubMethod.RenameFile(item, outFilePath);
                                            }
                                            iniHelp.Write(iniPath, "outputfiles", "file_" + index, outFilePath);
                                            index++;
                                        }
                                        nFileCount = index - nFileNum;
                                    }
                                    try
                                    {
                                        if (Directory.Exists(tempFolderPath1))
                                        {
                                            Directory.Delete(tempFolderPath1, true);
                                        }
                                    }
                                    catch { };
                                }
                                else
                                {
                                    PDFCIMG(asFile.pdfFile, strImgPath, "", iniPath, tempFolder, fileExt, filePwd,
                                      Quality, Kind, nWatermark, strWatermarkPath, bImgMerge, (progEnd - progStart) / 2 + progStart, progEnd);
                                }

                                nFileNum += nFileCount;
                                iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString());
                            }
                            else
                            {
                                // In direct mode the group's numbers select sheets, not pages, and
                                // each chosen sheet becomes one image.
                                ExcelToImg(asFile.excelFile, strImgPath, arrPageNums[i], iniPath, tempFolder, fileExt, filePwd,
                                   Quality, Kind, progStart, progEnd);
                                iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString());
                                // For direct Excel rendering the count grows by one image per
                                // chosen sheet.
                                nFileNum += nFileCount;
                            }
                        }
                    }
                    // Written once after every group, so the count covers long-picture, GIF and
                    // per-page entries alike.
                    iniHelp.Write(iniPath, "outputfiles", "filecount", nFileNum.ToString());
                    // Disposal errors are swallowed so that the final progress value is still
                    // written.
                    try
                    {
                        // pdfFile may be the original PDF or the PDF converted for the last group.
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
                    catch { }
                    // 100 is written only on a successful open. Failures leave progress wherever
                    // it stopped.
                    iniHelp.Write(iniPath, "progress", "progress", "100");
                }
                else
                {
                    intResult = -1;
                }
            }
            catch (Exception ex)
            {
                // The log line holds the time, a TOIMG tag, the message and the stack trace,
                // appended to errlog.txt in the base directory.
                pubMethod.writelog(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：TOIMG：" + ex.Message + ex.StackTrace);
                intResult = -1;
            }
            // The folder last set for output is deleted when the run failed or produced nothing in
            // it, so a failed or empty run does not leave that folder behind.
            if (!string.IsNullOrEmpty(strOutImgFolder))
            {
                if (-1 == intResult || pubMethod.GetDirectoryFileSize(strOutImgFolder) == 0)
                {
                    pubMethod.DeleteFolder(strOutImgFolder);
                }
            }
            pubMethod.memoryDispose(this);
        }

        /// <summary>
        /// Renders the chosen pages of pdfFile to files named fileOutPath_page.ext, for example
        /// out_7.png for page 7. The same Quality number sets the resolution and the JPEG device's
        /// quality argument. For each page it writes a file_N entry and a progress value unless
        /// iniPath is empty, and it sets nFileCount so the caller can advance its running count.
        /// When watermarking is enabled, a copy of each page is kept in a second document with the
        /// stamp added.
        /// </summary>
        internal void PDFCIMG(Document pdfFile, string fileOutPath, string pageRange, string iniPath, string tempFolder, string fileExt, string filePwd,
            string Quality, string Kind, int nWatermark, string strWatermarkPath, bool bImgMerge, int progStart = 0, int progEnd = 100)
        {
            // With no INI path, per-page output and progress are not reported.
            bool bNoIni = string.IsNullOrEmpty(iniPath);

            int rotate = Int32.Parse(Kind);
            // Quality must be an integer string; otherwise Int32.Parse throws to the caller.
            int nQuality = Int32.Parse(Quality);

            Resolution rel = new Resolution(nQuality);
            BmpDevice bmpDevice = new BmpDevice(rel);
            EmfDevice emfDevice = new EmfDevice(rel);
            GifDevice gifDevice = new GifDevice(rel);
            JpegDevice jpegDevice = new JpegDevice(rel, nQuality);
            PngDevice pngDevice = new PngDevice(rel);
            TiffDevice tiffDevice = new TiffDevice(rel);

            //处理图片
            int nPDFpageCount = pdfFile.Pages.Count;

            // An empty PDF sets -1 and leaves nFileCount unchanged, so the caller adds the
            // previous group's count again.
            if (nPDFpageCount == 0)
            {
                intResult = -1;
                return;
            }

            // Semicolons are turned into commas so that a range holding several groups is read as
            // one list of 1-based page numbers.
            List<int> listNum = Fpagenum.GetPage(pageRange.Replace(";", ","), nPDFpageCount);

            // An empty or unparsable range falls back to every page, 1 to nPDFpageCount.
            if (listNum == null || listNum.Count < 1)
            {
                listNum = new List<int>();
                for (int i = 1; i <= nPDFpageCount; i++)
                {
                    listNum.Add(i);
                }
            }
            nFileCount = listNum.Count;
            bool isImgWater = false;
            // The stamp watermark needs both a positive nWatermark and an image path; an empty
            // path disables it.
            if (nWatermark > 0 && !string.IsNullOrEmpty(strWatermarkPath))
            {
                isImgWater = true;
            }
            // docPdfW gets one page per entry in listNum, so its page i + 1 always matches entry
            // i. The stamped pages are rendered from it instead of pdfFile.
            Document docPdfW = new Document();
            ImageStamp imageStamp = null;
            //添加水印
            if (isImgWater)
            {
                //图片水印
                System.Drawing.Bitmap mybitmap = new System.Drawing.Bitmap(strWatermarkPath);
                imageStamp = new ImageStamp(strWatermarkPath);
                imageStamp.Background = false;
                imageStamp.RightMargin = 50;
                imageStamp.BottomMargin = 50;
                imageStamp.HorizontalAlignment = HorizontalAlignment.Right;
                imageStamp.VerticalAlignment = VerticalAlignment.Bottom;
                imageStamp.Width = mybitmap.Width;
                imageStamp.Height = mybitmap.Height;
                imageStamp.Opacity = 1;
                mybitmap.Dispose();

            }
            // Running height of the images since the last break. Each time it passes 50000 pixels,
            // the image before the break is re-rendered with the watermark.
            int nSpliceHeight = 0;
            int nSpliceMaxHeight = 50000;
            string lastFileOutPath = "";
            for (int i = 0; i < listNum.Count; i++)
            {
                int page = listNum[i];

                string fileOutPathTemp = string.Format("{0}_{1}", fileOutPath, page);
                //图片水印
                if (isImgWater)
                {
                    try
                    {
                        // If a page cannot be copied, a blank page is added instead so the index
                        // alignment with listNum is kept.
                        docPdfW.Pages.Add(pdfFile.Pages[page]);
                    }
                    catch { docPdfW.Pages.Add(); }
                    docPdfW.Pages[docPdfW.Pages.Count].AddStamp(imageStamp);
                }
                string fileOutPath1 = "";
                switch (fileExt)
                {
                    case "bmp":
                        fileOutPath1 = fileOutPathTemp + ".bmp";
                        // With merging on, only the last entry is rendered stamped here; the
                        // entries before each 50000-pixel break are re-rendered later by
                        // AddWatermarkToImg. Without merging, every page is stamped.
                        if (isImgWater && (!bImgMerge || (i == listNum.Count - 1)))
                        {
                            //图片水印
                            bmpDevice.Process(docPdfW.Pages[i + 1], fileOutPath1);
                        }
                        else
                        {
                            bmpDevice.Process(pdfFile.Pages[page], fileOutPath1);
                        }
                        break;
                    case "emf":
                        fileOutPath1 = fileOutPathTemp + ".emf";

                        if (isImgWater && (!bImgMerge || (i == listNum.Count - 1)))
                        {
                            //图片水印
                            emfDevice.Process(docPdfW.Pages[i + 1], fileOutPath1);
                        }
                        else
                        {
                            emfDevice.Process(pdfFile.Pages[page], fileOutPath1);
                        }
                        break;
                    case "gif":
                        fileOutPath1 = fileOutPathTemp + ".gif";

                        if (isImgWater && (!bImgMerge || (i == listNum.Count - 1)))
                        {
                            //图片水印
                            gifDevice.Process(docPdfW.Pages[i + 1], fileOutPath1);
                        }
                        else
                        {
                            gifDevice.Process(pdfFile.Pages[page], fileOutPath1);
                        }
                        break;
                    case "jpg":
                        fileOutPath1 = fileOutPathTemp + ".jpg";

                        if (isImgWater && (!bImgMerge || (i == listNum.Count - 1)))
                        {
                            //图片水印
                            jpegDevice.Process(docPdfW.Pages[i + 1], fileOutPath1);
                        }
                        else
                        {
                            jpegDevice.Process(pdfFile.Pages[page], fileOutPath1);
                        }
                        break;
                    case "png":
                        fileOutPath1 = fileOutPathTemp + ".png";

                        if (isImgWater && (!bImgMerge || (i == listNum.Count - 1)))
                        {
                            //图片水印
                            pngDevice.Process(docPdfW.Pages[i + 1], fileOutPath1);
                        }
                        else
                        {
                            pngDevice.Process(pdfFile.Pages[page], fileOutPath1);
                        }
                        break;
                    case "tif":
                        fileOutPath1 = fileOutPathTemp + ".tif";
                        if (isImgWater && (!bImgMerge || (i == listNum.Count - 1)))
                        {
                            //图片水印
                            tiffDevice.Process(docPdfW, i + 1, i + 1, fileOutPath1);
                        }
                        else
                        {
                            tiffDevice.Process(pdfFile, page, page, fileOutPath1);
                        }
                        break;
                    case "wmf":
                        fileOutPath1 = fileOutPathTemp + ".wmf";
                        // WMF is rendered as BMP first and then re-saved through System.Drawing,
                        // and the BMP is deleted afterwards. An error during that delete is
                        // ignored.
                        if (isImgWater && (!bImgMerge || (i == listNum.Count - 1)))
                        {
                            bmpDevice.Process(docPdfW.Pages[i + 1], fileOutPathTemp + ".bmp");
                        }
                        else
                        {
                            bmpDevice.Process(pdfFile.Pages[page], fileOutPathTemp + ".bmp");
                        }
                        Bitmap bitMap = new Bitmap(fileOutPathTemp + ".bmp");
                        bitMap.Save(fileOutPath1, System.Drawing.Imaging.ImageFormat.Wmf);
                        bitMap.Dispose();
                        try
                        {
                            System.IO.File.Delete(fileOutPathTemp + ".bmp");
                        }
                        catch { };
                        break;
                }
                if (isImgWater && bImgMerge)
                {
                    int nPicW = 0;
                    int nPicH = 0;
                    // Images whose size cannot be read add nothing to the running height.
                    if (pubMethod.GetPicResolution(fileOutPath1, out nPicW, out nPicH))
                    {
                        nSpliceHeight += nPicH;
                        // For example, with images 20000 pixels high, the third image takes the
                        // total to 60000. The total restarts at 20000, and the second image is
                        // re-rendered with the stamp.
                        if (nSpliceHeight > nSpliceMaxHeight)
                        {
                            nSpliceHeight = nPicH;
                            if (!string.IsNullOrEmpty(lastFileOutPath))
                            {
                                // i is 0-based, so docPdfW.Pages[i] is the stamped copy of the
                                // previous entry, whose base path is lastFileOutPath.
                                AddWatermarkToImg(docPdfW, lastFileOutPath, fileExt, nQuality, i);
                                // The re-rendered previous image is now newer than the current
                                // one, so their write times are swapped to keep time order equal
                                // to page order.
                                System.DateTime fdate = System.IO.File.GetLastWriteTime(fileOutPath1);
                                System.IO.File.SetLastWriteTime(fileOutPath1, System.IO.File.GetLastWriteTime(lastFileOutPath + "." + fileExt));
                                System.IO.File.SetLastWriteTime(lastFileOutPath + "." + fileExt, fdate);
                            }
                        }
                    }
                }
                // Holds the current page's path without its extension for the next round's break
                // check.
                lastFileOutPath = fileOutPathTemp;


                pubMethod.memoryDispose(this);
                if (!bNoIni)
                {
                    iniHelp.Write(iniPath, "outputfiles", "file_" + (nFileStart + i).ToString(), fileOutPath1);
                    // Progress is spread evenly over the pages. For example, with 5–36 and four
                    // pages, the first page writes 31 / 4 + 5 = 12 and the last writes 36.
                    iniHelp.Write(iniPath, "progress", "progress", (((i + 1) * (progEnd - progStart) / (listNum.Count)) + progStart).ToString());
                }
            }
            // docPdfW is created even when no watermark is used, so it is always freed here.
            if(docPdfW!=null)
            {
                docPdfW.FreeMemory();
                docPdfW.Dispose();
            }
            // intResult becomes 0 after any run that reaches here, whether or not every page
            // rendered.
            intResult = 0;
        }

        /// <summary>
        /// Renders each chosen worksheet, by 1-based sheet number, to a single image named
        /// fileOutPath_sheet.ext. For every sheet it writes a file_N entry starting at nFileStart
        /// and a progress value. Unlike PDFCIMG, it writes to iniPath without checking whether it
        /// is empty.
        /// </summary>
        internal void ExcelToImg(Workbook excelFile, string fileOutPath, string pageRange, string iniPath, string tempFolder, string fileExt, string filePwd,
            string Quality, string Kind, int progStart = 0, int progEnd = 100)
        {
            int excelFileSheetCount = excelFile.Worksheets.Count;
            if (excelFileSheetCount == 0)
            {
                intResult = -1;
                return;
            }
            List<int> listNum = Fpagenum.GetPage(pageRange, excelFileSheetCount);

            if (listNum == null || listNum.Count < 1)
            {
                listNum = new List<int>();
                for (int i = 1; i <= excelFileSheetCount; i++)
                {
                    listNum.Add(i);
                }
            }
            nFileCount = listNum.Count;

            // The result is discarded, but a non-numeric Kind still throws here.
            Int32.Parse(Kind);
            int nQuality = Int32.Parse(Quality);

            Resolution rel = new Resolution(300);
            BmpDevice bmpDevice = new BmpDevice();
            EmfDevice emfDevice = new EmfDevice();
            GifDevice gifDevice = new GifDevice();
            JpegDevice jpegDevice = new JpegDevice(rel, 100);
            PngDevice pngDevice = new PngDevice(rel);
            TiffDevice tiffDevice = new TiffDevice();

            int nPicWidth = 0;
            int nPicHeight = 0;
            for (int i = 0; i < listNum.Count; i++)
            {
                int page = listNum[i];

                string fileOutPathTemp = string.Format("{0}_{1}", fileOutPath, page);
                string fileOutPath1 = "";
                Worksheet sheet = excelFile.Worksheets[page - 1];
                ImageOrPrintOptions options = new ImageOrPrintOptions();
                ImageFormat imgFormat = ImageFormat.Jpeg;

                switch (fileExt)
                {
                    case "bmp":
                        fileOutPath1 = fileOutPathTemp + ".bmp";
                        options.ImageType = Aspose.Cells.Drawing.ImageType.Bmp;
                        imgFormat = ImageFormat.Bmp;
                        break;
                    case "emf":
                        fileOutPath1 = fileOutPathTemp + ".emf";
                        options.ImageType = Aspose.Cells.Drawing.ImageType.Emf;
                        imgFormat = ImageFormat.Emf;
                        break;
                    case "gif":
                        fileOutPath1 = fileOutPathTemp + ".gif";
                        options.ImageType = Aspose.Cells.Drawing.ImageType.Gif;
                        imgFormat = ImageFormat.Gif;
                        break;
                    case "jpg":
                        fileOutPath1 = fileOutPathTemp + ".jpg";
                        options.ImageType = Aspose.Cells.Drawing.ImageType.Jpeg;
                        break;
                    case "png":
                        fileOutPath1 = fileOutPathTemp + ".png";
                        options.ImageType = Aspose.Cells.Drawing.ImageType.Png;
                        imgFormat = ImageFormat.Png;
                        break;
                    case "tif":
                        fileOutPath1 = fileOutPathTemp + ".tif";
                        options.ImageType = Aspose.Cells.Drawing.ImageType.Tiff;
                        imgFormat = ImageFormat.Tiff;
                        break;
                    case "wmf":
                        fileOutPath1 = fileOutPathTemp + ".wmf";
                        options.ImageType = Aspose.Cells.Drawing.ImageType.Wmf;
                        imgFormat = ImageFormat.Wmf;
                        break;
                    default:
                        fileOutPath1 = fileOutPathTemp + ".jpg";
                        options.ImageType = Aspose.Cells.Drawing.ImageType.Jpeg;
                        break;
                }

                // Each sheet is printed only over its used area, with all columns on one page
                // width, at 100 dpi, and with no blank page when nothing prints.
                options.AllColumnsInOnePagePerSheet = true;
                options.CheckWorkbookDefaultFont = true;
                options.Quality = 100;
                options.OnlyArea = true;
                options.HorizontalResolution = 100;
                options.VerticalResolution = 100;
                options.OutputBlankPageWhenNothingToPrint = false;
                options.Transparent = false;

                SheetRender sr = new SheetRender(sheet, options);
                if (sr.PageCount > 0)
                {
                    // The printed pages are stacked vertically. The canvas is as wide as the
                    // widest page and as tall as all pages together; pages of 800×1000 and 700×600
                    // give an 800×1600 canvas, with the second page drawn at y = 1000.
                    Bitmap[] imgs = new Bitmap[sr.PageCount];
                    int picW = 0;
                    int picH = 0;

                    for (int j = 0; j < sr.PageCount; j++)
                    {
                        imgs[j] = sr.ToImage(j);
                        picH += imgs[j].Height;
                        picW = picW < imgs[j].Width ? imgs[j].Width : picW;
                    }
                    nPicWidth = picW;
                    nPicHeight = picH;
                    Bitmap newBmp = new Bitmap(picW, picH);
                    Graphics graph = Graphics.FromImage(newBmp);
                    // The white fill covers the strip that narrower pages leave uncovered.
                    graph.FillRectangle(Brushes.White, new System.Drawing.Rectangle(0, 0, picW, picH));
                    int h = 0;
                    for (int j = 0; j < sr.PageCount; j++)
                    {
                        if (j > 0)
                        {
                            // Each page starts where the one before it ended.
                            h += imgs[j - 1].Height;
                        }
                        graph.DrawImage(imgs[j], new System.Drawing.Point(0, h));
                    }
                    // Saved in the format that fileExt names; emf and wmf have no encoder and
                    // fall back to png data.
                    newBmp.Save(fileOutPath1, imgFormat);
                    graph.Dispose();
                    newBmp.Dispose();
                    foreach (Bitmap img in imgs)
                    {
                        img.Dispose();
                    }
                    imgs = null;
                }
                else
                {
                    // A sheet with nothing to print still gets a file, so every chosen sheet has
                    // its own entry. The file is a plain bitmap sized like the last rendered
                    // sheet, or 500×500 if none has been rendered yet.
                    Bitmap newBmp = new Bitmap(nPicWidth > 0 ? nPicWidth : 500, nPicHeight > 0 ? nPicHeight : 500);
                    newBmp.Save(fileOutPath1, imgFormat);
                    newBmp.Dispose();
                }

                pubMethod.memoryDispose(this);
                iniHelp.Write(iniPath, "outputfiles", "file_" + (nFileStart + i).ToString(), fileOutPath1);
                iniHelp.Write(iniPath, "progress", "progress", (((i + 1) * (progEnd - progStart) / (listNum.Count)) + progStart).ToString());
            }
            intResult = 0;
        }

        //公布的计算大小方法太慢，另外压缩参数无用，修改计算方式
        //计算压缩大小
        internal void GetCompressSize(Document pdfFile, string fileOutPath, string pageRange, string iniPath, string tempFolder, string fileExt, string filePwd,
            string Quality, string Kind, int progStart = 0, int progEnd = 100)
        {
            int nQuality = Int32.Parse(Quality);

            JpegDevice jpegDevice = new JpegDevice(new Resolution(nQuality), nQuality);
            //处理图片
            int nPDFpageCount = pdfFile.Pages.Count;

            // Same page selection as PDFCIMG: semicolons count as commas, and an empty result
            // means every page.
            List<int> listNum = Fpagenum.GetPage(pageRange.Replace(";", ","), nPDFpageCount);

            if (listNum == null || listNum.Count < 1)
            {
                listNum = new List<int>();
                for (int i = 1; i <= nPDFpageCount; i++)
                {
                    listNum.Add(i);
                }
            }
            long nTotalSize = 0;
            int nStart = 0;
            int nAverg = 0;
            int nCount = 20;//抽样
            int nAvergNum = nCount / 2;//加权均值数
            //截取中间页码
            if (listNum.Count / nCount >= 2)
            {
                nStart = listNum.Count / 2 - nCount / 2;
            }
            while (nStart < listNum.Count)
            {
                try
                {
                    int page = listNum[nStart];
                    MemoryStream ms = new MemoryStream();
                    // Each sample is encoded into memory only, and its length is the size
                    // measured.
                    jpegDevice.Process(pdfFile.Pages[page], ms);
                    //取前n个页面计算出平均大小x页数
                    nTotalSize += ms.Length;
                    nAverg++;
                }
                catch { }
                pubMethod.memoryDispose(this);
                if (nCount == nAverg)
                {
                    break;
                }
                nStart++;
            }
            if (nAverg > 0)
            {
                intResult = 0;
                // For example, three samples totalling 300000 bytes from a 50-page list give
                // 100000 × 50 = 5000000 bytes, printed as 5000000 and as 4.77 MB.
                double dblAvgSize = ((double)nTotalSize / nAverg) * listNum.Count;
                Console.WriteLine(dblAvgSize.ToString("0"));
                Console.WriteLine((dblAvgSize / 1024 / 1024).ToString("0.00"));

            }
            else
            {
                // -1 means no sampled page rendered, including the case of an empty PDF.
                intResult = -1;
            }
        }

        /// <summary>
        /// Replaces strImgPath.fileExt with a fresh rendering of the given page. For tif and wmf it
        /// renders a temporary BMP, converts it through System.Drawing and then deletes the BMP.
        /// </summary>
        internal void AddWatermarkToPdf(Aspose.Pdf.Page page, string strImgPath, string fileExt, int nQuality)
        {
            try
            {
                // The old file is removed first so the new rendering does not meet an existing
                // file. A failed delete is ignored and rendering still goes ahead.
                System.IO.File.Delete(strImgPath + "." + fileExt);
            }
            catch { }
            Resolution rel = new Resolution(nQuality);
            BmpDevice bmpDevice = new BmpDevice(rel);
            EmfDevice emfDevice = new EmfDevice(rel);
            GifDevice gifDevice = new GifDevice(rel);
            JpegDevice jpegDevice = new JpegDevice(rel, 100);
            PngDevice pngDevice = new PngDevice(rel);
            TiffDevice tiffDevice = new TiffDevice();

            switch (fileExt)
            {
                case "bmp":
                    bmpDevice.Process(page, strImgPath + ".bmp");
                    break;
                case "emf":
                    emfDevice.Process(page, strImgPath + ".emf");
                    break;
                case "gif":
                    gifDevice.Process(page, strImgPath + ".gif");
                    break;
                case "jpg":
                    jpegDevice.Process(page, strImgPath + ".jpg");
                    break;
                case "png":
                    pngDevice.Process(page, strImgPath + ".png");
                    break;
                case "tif":
                    bmpDevice.Process(page, strImgPath + ".bmp");
                    Bitmap btm = new Bitmap(strImgPath + ".bmp");
                    btm.Save(strImgPath + ".tif", System.Drawing.Imaging.ImageFormat.Tiff);
                    btm.Dispose();
                    try
                    {
                        System.IO.File.Delete(strImgPath + ".bmp");
                    }
                    catch { }
                    break;
                case "wmf":
                    bmpDevice.Process(page, strImgPath + ".bmp");
                    Bitmap btm1 = new Bitmap(strImgPath + ".bmp");
                    btm1.Save(strImgPath + ".wmf", System.Drawing.Imaging.ImageFormat.Tiff);
                    btm1.Dispose();
                    try
                    {
                        System.IO.File.Delete(strImgPath + ".bmp");
                    }
                    catch { }
                    break;
            }

        }

        /// <summary>
        /// Replaces strImgPath.fileExt with a fresh rendering of the page at the 1-based nPageIndex
        /// of pdfFile. PDFCIMG calls it with its stamped document to re-render the image just
        /// before a splice break.
        /// </summary>
        internal void AddWatermarkToImg(Document pdfFile, string strImgPath, string fileExt, int nQuality, int nPageIndex)
        {
            try
            {
                // Deleting first means a failed render leaves no stale image under the same name;
                // a failed delete is ignored.
                System.IO.File.Delete(strImgPath + "." + fileExt);
            }
            catch { }
            Resolution rel = new Resolution(nQuality);
            BmpDevice bmpDevice = new BmpDevice(rel);
            EmfDevice emfDevice = new EmfDevice(rel);
            GifDevice gifDevice = new GifDevice(rel);
            JpegDevice jpegDevice = new JpegDevice(rel, 100);
            PngDevice pngDevice = new PngDevice(rel);
            TiffDevice tiffDevice = new TiffDevice(rel);

            switch (fileExt)
            {
                case "bmp":
                    bmpDevice.Process(pdfFile.Pages[nPageIndex], strImgPath + ".bmp");
                    break;
                case "emf":
                    emfDevice.Process(pdfFile.Pages[nPageIndex], strImgPath + ".emf");
                    break;
                case "gif":
                    gifDevice.Process(pdfFile.Pages[nPageIndex], strImgPath + ".gif");
                    break;
                case "jpg":
                    jpegDevice.Process(pdfFile.Pages[nPageIndex], strImgPath + ".jpg");
                    break;
                case "png":
                    pngDevice.Process(pdfFile.Pages[nPageIndex], strImgPath + ".png");
                    break;
                case "tif":
                    // The page number is given as both first and last page, so the TIFF holds only
                    // that page.
                    tiffDevice.Process(pdfFile, nPageIndex, nPageIndex, strImgPath + ".tif");
                    break;
                case "wmf":
                    bmpDevice.Process(pdfFile.Pages[nPageIndex], strImgPath + ".bmp");
                    Bitmap btm1 = new Bitmap(strImgPath + ".bmp");
                    // Saved as PDFCIMG saves the other .wmf pages.
                    btm1.Save(strImgPath + ".wmf", System.Drawing.Imaging.ImageFormat.Wmf);
                    btm1.Dispose();
                    try
                    {
                        System.IO.File.Delete(strImgPath + ".bmp");
                    }
                    catch { }
                    break;
            }
        }


    }
}
