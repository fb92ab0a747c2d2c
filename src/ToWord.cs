/*
 * Converts one source file into one or more Word documents, using PDF as the intermediate form: a
 * PDF source is used directly, while presentation, spreadsheet and word-processor sources are
 * first turned into PDF through ToPdf. The constructor does all the work: it opens the source
 * through AsPoseFile, splits the page-range string on ';' into one output file per entry, and
 * passes each PDF to CwordPage. CwordPage cuts the pages into batches of 50, converts every page
 * on its own into DOCX, joins the batches into the final file and deletes its temporary files.
 * Progress values and output file names are written to the INI file at iniPath as each step
 * finishes, and intResult ends as -1 on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PDFwatermark;
namespace PubOperate
{
    public class ToWord
    {
        /// <summary>
        /// Result code: stays 0 on success; set to -1 when the source could not be opened or any
        /// exception was caught.
        /// </summary>
        public int intResult = 0;
        /// <summary>
        /// progStart is written once as the first progress value, then both progStart and progEnd
        /// are recomputed for each page-range entry. type "2" picks Flow recognition; any other
        /// value keeps Textbox.
        /// </summary>
        public ToWord(string taskType, string filesPath, string outPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd, string waterPath, int progStart = 5, int progEnd = 100,string type="1")
        {
            try
            {
                Aspose.Pdf.DocSaveOptions.RecognitionMode recognitionMode = Aspose.Pdf.DocSaveOptions.RecognitionMode.Textbox;
                if (type == "2")
                {
                    recognitionMode = Aspose.Pdf.DocSaveOptions.RecognitionMode.Flow;
                }
                // These options are shared by every page conversion in CwordPage. Images are
                // rendered at 300 dpi in both directions, and bullet recognition and merging of
                // adjacent images are turned off.
                Aspose.Pdf.DocSaveOptions DocXOptions = new Aspose.Pdf.DocSaveOptions { Format = Aspose.Pdf.DocSaveOptions.DocFormat.DocX, RecognizeBullets = false, AddReturnToLineEnd = true, TryMergeAdjacentSameBackgroundImages = false, Mode = recognitionMode, ImageResolutionX = 300, ImageResolutionY = 300 };

                bool isReadyFile = false;
                // AsPoseFile reports through the ref flag whether the source could be opened. The
                // branches below pick the conversion path by checking which of its document fields
                // is set.
                PubMethod.AsPoseFile asf = new PubMethod.AsPoseFile(filesPath, iniPath, filePwd, ref isReadyFile);

                PubMethod.iniHelp.Write(iniPath, "progress", "progress", progStart.ToString(), "");
                if (isReadyFile == true)
                {
                    // The output base name is the source name without extension, cleaned by
                    // ReplaceFileNameStr and placed in outPath.
                    string tempFileName = PubMethod.pubMethod.ReplaceFileNameStr(System.IO.Path.GetFileNameWithoutExtension(filesPath));
                    string tempFileName2 = System.IO.Path.Combine(outPath, tempFileName);
                    // A null or empty range still splits into one empty entry, so exactly one
                    // output file is produced.
                    if (pageRange == null) { pageRange = string.Empty; }
                    string[] tempPageRange = pageRange.Split(';');
                    string tempFileExe = "docx";
                    if (fileExt == "doc")
                    {
                        tempFileExe = "doc";
                    }
                    else if (fileExt == "wps")
                    {
                        tempFileExe = "wps";
                    }
                    for (int i = 0; i < tempPageRange.Length; i++)
                    {
                        string tempOutPath = string.Empty;
                        // With several range entries each output gets the entry as a suffix, so
                        // entries A and B give name_A.docx and name_B.docx; a single entry gives
                        // name.docx. The extension is doc or wps when fileExt asks for it and docx
                        // otherwise.
                        if (tempPageRange.Length > 1) { tempOutPath = tempFileName2 + "_" + tempPageRange[i] + "." + tempFileExe; } else { tempOutPath = tempFileName2 + "." + tempFileExe; }

                        // An existing file is never overwritten: a random number from 1000 to 9999
                        // is appended, e.g. report.docx becomes report_4821.docx. The new name is
                        // not checked again.
                        if (File.Exists(tempOutPath))
                        {
                            Random rnd = new Random();
                            int ivalue = rnd.Next(1000, 9999);
                            tempOutPath = Path.Combine(System.IO.Path.GetDirectoryName(tempOutPath), System.IO.Path.GetFileNameWithoutExtension(tempOutPath) + "_" + ivalue + Path.GetExtension(tempOutPath));
                        }
                        //如果文件存在则输出文件名加随机数//
                        progStart = (95 / tempPageRange.Length) * i + 5;
                        // The 95 points after the first 5 are shared among the range entries with
                        // integer division. With 3 entries, 95/3 = 31, so the ranges are 5–36,
                        // 36–67 and 67–98.
                        progEnd = (95 / tempPageRange.Length) * (i + 1) + 5;
                        // With a single entry progEnd would be 100; it is capped at 99 so that 100
                        // is only written after cleanup at the end.
                        if (progEnd >= 100) { progEnd = 99; }
                        if (asf.pptFile != null)
                        {
                            ToPdf tsPdf = new ToPdf();
                            // For converted sources the range is split in two: the first half for
                            // the PDF conversion and the second half for CwordPage. With 5–99 the
                            // midpoint is 5 + 94/2 = 52. The resulting PDF is read back from
                            // tsPdf.pdfoutFile.
                            tsPdf.PPTtoPDF(
                                taskType,
                                asf.pptFile, 
                                tempOutPath, 
                                iniPath, 
                                tempPageRange[i], 
                                tempFolder, 
                                fileExt, 
                                filePwd, 
                                progStart, 
                                progStart + (progEnd - progStart) / 2,
                                0,
                                null,
                                "0");
                            PubMethod.iniHelp.Write(iniPath, "progress", "progress", (progStart + (progEnd - progStart) / 2).ToString(), "");
                            List<int> lstPage = new List<int>();
                            // Page count of the PDF produced by the conversion above.
                            int pageCount = tsPdf.pdfoutFile.Pages.Count;
                            if (lstPage == null || lstPage.Count < 1)
                            {
                                lstPage = new List<int>();
                                for (int x = 1; x <= pageCount; x++)
                                {
                                    lstPage.Add(x);
                                }
                            }
                            else
                            {
                                lstPage = PubMethod.Fpagenum.GetPage(tempPageRange[i], pageCount);
                            }
                            CwordPage(tsPdf.pdfoutFile,
                                DocXOptions,
                                tempOutPath,
                                iniPath,
                                lstPage,
                                tempFolder,
                                fileExt,
                                filePwd,
                                waterPath,
                                progStart + (progEnd - progStart) / 2,
                                progEnd
                            );
                            // Each output path is recorded under outputfiles as file_0, file_1 and
                            // so on, in range order.
                            PubMethod.iniHelp.Write(iniPath, "outputfiles", "file_" + i, tempOutPath, "");
                            PubMethod.iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
                            // The intermediate PDF is released before the next range entry is
                            // converted.
                            tsPdf.pdfoutFile.FreeMemory();
                            tsPdf.pdfoutFile.Dispose();
                            tsPdf.pdfoutFile = null;
                        }
                        else if (asf.excelFile !=null)
                        {
                            ToPdf tsPdf = new ToPdf();
                            tsPdf.EXCELtoPDF(taskType, asf.excelFile, tempOutPath, iniPath, tempPageRange[i], tempFolder, fileExt, filePwd, progStart, progStart + (progEnd - progStart) / 2, 0, null, "1", "0");
                            PubMethod.iniHelp.Write(iniPath, "progress", "progress", (progStart + (progEnd - progStart) / 2).ToString(), "");
                            List<int> lstPage = new List<int>();
                            int pageCount = tsPdf.pdfoutFile.Pages.Count;
                            for (int x = 1; x <= pageCount; x++)
                            {
                                lstPage.Add(x);
                            }
                            CwordPage(tsPdf.pdfoutFile,
                                DocXOptions,
                                tempOutPath,
                                iniPath,
                                lstPage,
                                tempFolder,
                                fileExt,
                                filePwd,
                                waterPath,
                                progStart + (progEnd - progStart) / 2,
                                progEnd
                            );
                            PubMethod.iniHelp.Write(iniPath, "outputfiles", "file_" + i, tempOutPath, "");
                            PubMethod.iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
                            tsPdf.pdfoutFile.FreeMemory();
                            tsPdf.pdfoutFile.Dispose();
                            tsPdf.pdfoutFile = null;
                        }
                        else if(asf.wordFile!=null)
                        {
                            ToPdf tsPdf = new ToPdf();
                            tsPdf.WORDtoPDF(taskType, asf.wordFile, tempOutPath, iniPath, tempPageRange[i], tempFolder, fileExt, filePwd, progStart, progStart + (progEnd - progStart) / 2, 0, null,"0");
                            PubMethod.iniHelp.Write(iniPath, "progress", "progress", (progStart + (progEnd - progStart) / 2).ToString(), "");
                            List<int> lstPage = new List<int>();
                            int pageCount = tsPdf.pdfoutFile.Pages.Count;
                            for (int x = 1; x <= pageCount; x++)
                            {
                                lstPage.Add(x);
                            }
                            CwordPage(tsPdf.pdfoutFile,
                                DocXOptions,
                                tempOutPath,
                                iniPath,
                                lstPage,
                                tempFolder,
                                fileExt,
                                filePwd,
                                waterPath,
                                progStart + (progEnd - progStart) / 2,
                                progEnd
                            );
                            PubMethod.iniHelp.Write(iniPath, "outputfiles", "file_" + i, tempOutPath, "");
                            PubMethod.iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
                            tsPdf.pdfoutFile.FreeMemory();
                            tsPdf.pdfoutFile.Dispose();
                            tsPdf.pdfoutFile = null;
                        }
                        else
                        {
                            // For a PDF source, GetPage turns the range entry into page numbers; a
                            // null or empty result falls back to every page. This branch gives
                            // CwordPage the whole progress range, since no intermediate conversion
                            // takes place.
                            int pageCount = asf.pdfFile.Pages.Count;
                            List<int> lstPage = PubMethod.Fpagenum.GetPage(tempPageRange[i], pageCount);
                            if (lstPage == null || lstPage.Count < 1)
                            {
                                lstPage = new List<int>();
                                for (int x = 1; x <= pageCount; x++)
                                {
                                    lstPage.Add(x);
                                }
                            }
                            CwordPage(asf.pdfFile,
                                DocXOptions,
                                tempOutPath,
                                iniPath,
                                lstPage,
                                tempFolder,
                                fileExt,
                                filePwd,
                                waterPath,
                                progStart,
                                progEnd
                            );
                            PubMethod.iniHelp.Write(iniPath, "outputfiles", "file_" + i, tempOutPath, "");
                            PubMethod.iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
                        }
                    }
                    // filecount equals the number of range entries, matching the file_N keys
                    // written above.
                    PubMethod.iniHelp.Write(iniPath, "outputfiles", "filecount", tempPageRange.Length.ToString(), "");
                    // Cleanup errors are swallowed so that the final progress of 100 is still
                    // written.
                    try
                    {
                        if (asf.pdfFile != null) { asf.pdfFile.FreeMemory(); asf.pdfFile.Dispose(); }
                        if (asf.pptFile != null) { asf.pptFile.Dispose(); }
                        if (asf.excelFile != null) { asf.excelFile.Dispose(); }
                    }
                    catch { }
                    PubMethod.iniHelp.Write(iniPath, "progress", "progress", "100", "");
                    PubMethod.pubMethod.memoryDispose(this);
                }
                else
                { intResult = -1; }
            }
            catch (Exception er)
            {
                // Any failure is appended to errlog.txt in the application base directory, with a
                // timestamp and stack trace.
                PubMethod.pubMethod.writelog(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：TOWORD："+er.Message + er.StackTrace);
                intResult = -1;
            }
            PubMethod.pubMethod.memoryDispose(this);
        }
        /// <summary>
        /// Converts the listed pages of pdfDoc into one Word file at outPath in three stages: split
        /// into 50-page temp PDFs, convert each page to DOCX and save one temp DOCX per batch, then
        /// join the batches, optionally append the waterPath document, and save. pageList holds
        /// 1-based page numbers into pdfDoc.
        /// </summary>
        protected void CwordPage(Aspose.Pdf.Document pdfDoc, Aspose.Pdf.DocSaveOptions docXOptions, string outPath, string iniPath, List<int> pageList, string tempFolder, string fileExt, string filePwd, string waterPath, int progStart = 0, int progEnd = 100)
        {
            // An empty Word document, saved in place of any page whose conversion throws.
            Aspose.Words.Document blankDoc = new Aspose.Words.Document();

            #region 分批转换函数0

            int pagesCount = pageList.Count;
            // Batches hold 50 pages each: 120 pages give Ceiling(2.4) = 3 batches.
            int batchCout = (int)Math.Ceiling(pagesCount / 50.0);
            // The GUID, formatted as 32 hex digits, makes the temp file prefix unique to this
            // call, so parallel conversions sharing tempFolder do not clash.
            string tempFileName = System.IO.Path.Combine(tempFolder, string.Format("temp{0:N}_", Guid.NewGuid()));
            if (!System.IO.Directory.Exists(tempFolder)) { System.IO.Directory.CreateDirectory(tempFolder); }
            int tempSize = 0;
            int perFile = 5; //pdf一次提取50页转src，这过程给5%进度
            int perMergeFile = 4;   //合成第一个大文件给4%进度
            // The progress range is split into extraction (perFile), per-page conversion
            // (progStep) and joining (perMergeFile). A range of 9 or more gives 5 and 4 points and
            // leaves the rest, e.g. 52–99 gives 47 − 9 = 38.
            var progStep = progEnd - progStart;
            // Small ranges give per-page conversion nothing: a step of 7 gives perFile 2 and
            // perMergeFile 5; a step of 3 gives perFile 0 and perMergeFile 3.
            if (progStep < 9)
            {
                if (progStep < 5)
                {
                    perFile = 0;
                    perMergeFile = progStep;
                }
                else
                {
                    perFile = progStep - 5;
                    perMergeFile = 5;
                }
                progStep = 0;
            }
            else
            {
                progStep = progStep - 9;
            }
            for (int j = 1; j <= batchCout; j++)
            {
                // start and end are indexes into pageList, end exclusive: with 120 pages, batch 3
                // covers indexes 100 to 119.
                int start = (j - 1) * 50;
                int end = (j * 50 > pagesCount) ? pagesCount : j * 50;

                Aspose.Pdf.Document subPdf = new Aspose.Pdf.Document();
                for (int i = start; i < end; i++)
                {
                    try
                    {
                        // A page that cannot be read or copied is skipped without notice and left
                        // out of the batch.
                        Aspose.Pdf.Page copiedPage = pdfDoc.Pages[pageList[i]];
                        subPdf.Pages.Add(copiedPage);
                        copiedPage.FreeMemory();
                        copiedPage.Dispose();
                    }
                    catch
                    {
                    }
                }
                // Each batch is saved as tempXXX_pdf_j.pdf, with j counting from 1, so the next
                // stage can load it back batch by batch.
                subPdf.Save(string.Format("{0}pdf_{1}.pdf", tempFileName, j));
                subPdf.FreeMemory();
                subPdf.Dispose();
            }
            #endregion
            PubMethod.iniHelp.Write(iniPath, "progress", "progress", (progStart + perFile).ToString(), "");
            #region 分批转换函数1
            // mergeDoc is reused for every batch and emptied at the start of each loop.
            Aspose.Words.Document mergeDoc = new Aspose.Words.Document();
            for (int j = 1; j <= batchCout; j++)
            {
                // Clears the previous batch's content so each temp docx holds only its own batch's
                // pages. The nodes are listed first, as removing them changes ChildNodes.
                foreach (Aspose.Words.Node node in mergeDoc.ChildNodes.ToArray())
                {
                    node.Remove();
                }
                Aspose.Pdf.Document subPdf = new Aspose.Pdf.Document(string.Format("{0}pdf_{1}.pdf", tempFileName, j));
                int subPagesCount = subPdf.Pages.Count;
                // One temp DOCX per batch, named tempXXX_j.docx after the same prefix.
                FileStream outFileStream = new FileStream(string.Format("{0}{1}.docx", tempFileName, j),
                                        FileMode.OpenOrCreate, FileAccess.ReadWrite);
                tempSize += subPagesCount;
                Aspose.Pdf.Document dc = new Aspose.Pdf.Document();
                for (int i = 1; i <= subPagesCount; i++)
                {
                    // dc is emptied before each page is added, so every save converts exactly one
                    // page.
                    dc.Pages.Delete();
                    Aspose.Pdf.Page copiedPage = subPdf.Pages[i];
                    dc.Pages.Add(copiedPage);
                    // The stream starts with 8 MB of capacity to limit reallocation while a page
                    // is written.
                    MemoryStream outputDocxStream = new MemoryStream(8 * 1024 * 1024);
                    try
                    {
                        dc.Save(outputDocxStream, docXOptions);
                        dc.FreeMemory();
                    }
                    catch
                    {
                        // If a page fails to convert, a blank document is appended in its place
                        // and the remaining pages still go through.
                        blankDoc.Save(outputDocxStream, Aspose.Words.SaveFormat.Docx);
                    }
                    Aspose.Words.Document doc2 = new Aspose.Words.Document(outputDocxStream);
                    mergeDoc.AppendDocument(doc2, Aspose.Words.ImportFormatMode.KeepSourceFormatting);
                    outputDocxStream.Close();
                    outputDocxStream.Dispose();
                    // Per-page progress scales the pages done so far over the conversion budget.
                    // With progStart 52, progStep 38 and 100 pages, page 25 of batch 1 gives 25 ×
                    // (38 − 5 − 4 − 1) / 100 = 7, written as 52 + 5 + 7 = 64.
                    PubMethod.iniHelp.Write(iniPath, "progress", "progress", (((j - 1) * 50 + i) * (progStep - perFile - perMergeFile - 1) / pageList.Count + progStart + perFile).ToString(), "");
                    copiedPage.FreeMemory();
                    PubMethod.pubMethod.memoryDispose(this);
                }
                // After each batch: with progStep 38 and 2 batches, batch 1 gives 34 × 1 / 2 = 17,
                // written as 52 + 5 + 17 = 74.
                PubMethod.iniHelp.Write(iniPath, "progress", "progress", ((progStep - perMergeFile) * j / batchCout + progStart + perFile).ToString(), "");
                // At this point mergeDoc holds only batch j's pages.
                mergeDoc.Save(outFileStream, Aspose.Words.SaveFormat.Docx);
                outFileStream.Flush();
                outFileStream.Close();
                outFileStream.Dispose();

                subPdf.FreeMemory();
                subPdf.Dispose();
                dc.FreeMemory();
                dc.Dispose();
            }
            // bigDoc gathers the batch documents in batch order to form the final file.
            Aspose.Words.Document bigDoc = new Aspose.Words.Document();
            foreach (Aspose.Words.Node node in bigDoc.ChildNodes)
            {
                node.Remove();
            }
            for (int j = 1; j <= batchCout; j++)
            {
                string fileLoad = string.Format("{0}{1}.docx", tempFileName, j);
                string pdfLoad = string.Format("{0}pdf_{1}.pdf", tempFileName, j);
                FileStream outFileStream = new FileStream(fileLoad, FileMode.Open,
                FileAccess.Read, FileShare.ReadWrite);
                Aspose.Words.Document doc3 = new Aspose.Words.Document(outFileStream);
                bigDoc.AppendDocument(doc3, Aspose.Words.ImportFormatMode.KeepSourceFormatting);
                outFileStream.Close();
                outFileStream.Dispose();
                // Each batch's temp DOCX and PDF are deleted once the DOCX has been appended.
                if (File.Exists(fileLoad))
                {
                    File.Delete(fileLoad);
                }
                if (File.Exists(pdfLoad))
                {
                    File.Delete(pdfLoad);
                }
                // Joining progress moves through perMergeFile in steps of perMergeFile /
                // batchCout, starting above progStart + progStep.
                PubMethod.iniHelp.Write(iniPath, "progress", "progress", ((j + 1) * perMergeFile / batchCout + progStart + progStep).ToString(), "");

            }
            // When waterPath is not empty, that Word document is appended after all converted
            // pages.
            if (waterPath != "")
            {
                FileStream outFileStream = new FileStream(waterPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                Aspose.Words.Document doc3 = new Aspose.Words.Document(outFileStream);
                bigDoc.AppendDocument(doc3, Aspose.Words.ImportFormatMode.KeepSourceFormatting);
                outFileStream.Close();
            }
            // The comparison ignores case: .doc and .wps outputs are saved in the binary Doc
            // format, and any other path is saved in the format Aspose.Words picks from its
            // extension.
            if (outPath.ToLower().EndsWith(".doc") || outPath.ToLower().EndsWith(".wps"))
            {
                bigDoc.Save(outPath, Aspose.Words.SaveFormat.Doc);
            }
            else
            {
                bigDoc.Save(outPath);
            }
            PubMethod.iniHelp.Write(iniPath, "progress", "progress", progEnd.ToString(), "");
            PubMethod.pubMethod.memoryDispose(this);
            #endregion
        }
    }
}
