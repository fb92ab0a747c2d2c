/*
 * Reports page counts and first-page sizes for batches of office and PDF files given as one
 * '|'-separated string. Each public method splits the paths, logs every path to errlog.txt, picks
 * a reader by the lowercase extension and collects one entry per path in input order. The entries
 * are joined with '|' and printed to the console, and the two INI variants also store them in the
 * filepagenum section through iniHelp. Worksheets and slides count as pages for spreadsheets and
 * presentations. get_SetupDisk_code uses WMI to turn a drive's volume serial number into a decimal
 * string.
 */
using Aspose.Cells;
using Aspose.Slides;
using Aspose.Words.Rendering;
using PubMethod;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace PubOperate
{
    /// <summary>
    /// Holds only static methods; nothing is kept between calls.
    /// </summary>
    public class GetFilePageCount
    {
        /// <summary>
        ///  批量获取文件页数,多个文件以|进行分割
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public static int GetFilePages(string filePath)
        {
            List<string> result = new List<string>();
            string[] filePathList = filePath.Split('|');
            // One entry is added per path, so the output keeps the input order and length; an
            // empty input string splits into one empty path and prints "-1".
            for (int i = 0; i < filePathList.Length; i++)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), filePathList[i]);
                // pageNum starts at -1, so a missing file, an unknown extension or any exception
                // reports -1. Example: "a.pdf|b.txt|c.docx", all present, prints "12|-1|3" when
                // a.pdf has 12 pages and c.docx has 3.
                int pageNum = -1;
                try
                {
                    if(!File.Exists(filePathList[i]))
                    {
                        result.Add(pageNum.ToString());
                        continue;
                    }
                    string ExtensionFile = Path.GetExtension(filePathList[i]).ToLower();
                    // .caj files go through the PDF reader as well.
                    if (ExtensionFile == ".pdf" || ExtensionFile == ".caj")
                    {
                        Aspose.Pdf.Facades.PdfFileInfo PdfInfo = new Aspose.Pdf.Facades.PdfFileInfo();
                        PdfInfo.BindPdf(filePathList[i]);
                        // An encrypted PDF is opened without a password; if that fails the entry
                        // is 0, which keeps it apart from the -1 of a missing or unreadable file.
                        if (PdfInfo.IsEncrypted)
                        {
                            try
                            {
                                //加密的文件没有空密码，所以直接打开报错
                                Aspose.Pdf.Document pdfDoc = new Aspose.Pdf.Document(filePathList[i]);
                                pageNum = pdfDoc.Pages.Count;
                                pdfDoc.FreeMemory();
                                pdfDoc.Dispose();
                            }
                            catch
                            {
                                pageNum = 0;
                            }
                        }
                        else
                        {
                            Aspose.Pdf.Document pdfDoc = new Aspose.Pdf.Document(filePathList[i]);
                            pageNum = pdfDoc.Pages.Count;
                            pdfDoc.FreeMemory();
                            pdfDoc.Dispose();
                        }
                        PdfInfo.Close();
                    }
                    else if (ExtensionFile == ".doc" || ExtensionFile == ".docx" || ExtensionFile == ".wps")
                    {
                        pageNum = new Aspose.Words.Document(filePathList[i]).PageCount;
                    }
                    else if (ExtensionFile == ".ppt" || ExtensionFile == ".pptx" || ExtensionFile == ".dps")
                    {
                        Presentation pptFile = new Presentation(filePathList[i]);
                        pageNum = pptFile.Slides.Count;
                        pptFile.Dispose();
                    }
                    else if (ExtensionFile == ".xls" || ExtensionFile == ".xlsx"|| ExtensionFile == ".et")
                    {
                        Workbook excelFile = new Workbook(filePathList[i]);
                        // For spreadsheets the count is the number of worksheets, not of printed
                        // pages.
                        pageNum = excelFile.Worksheets.Count;
                        excelFile.Dispose();
                    }
                }
                catch
                {
                    pageNum = -1;
                }
                result.Add(pageNum.ToString());
            }
            Console.Write(string.Join("|", result.ToArray()));
            // 1 is returned whatever happened to each file; the results exist only in the console
            // output.
            return 1;
        }

        /// <summary>
        ///  批量获取文件页数,多个文件以|进行分割
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="iniPath">结果写入的ini文件路径</param>
        public static int GetFilePagesByFile(string filePath,string iniPath)
        {
            // The INI folder is created first so the write at the end does not fail; a bare file
            // name has no folder to create.
            string folderPath = Path.GetDirectoryName(iniPath);
            if (!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            List<string> result = new List<string>();
            // Counting works the same way as in GetFilePages.
            string[] filePathList = filePath.Split('|');
            for (int i = 0; i < filePathList.Length; i++)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), filePathList[i]);
                int pageNum = -1;
                try
                {
                    if (!File.Exists(filePathList[i]))
                    {
                        result.Add(pageNum.ToString());
                        continue;
                    }
                    string ExtensionFile = Path.GetExtension(filePathList[i]).ToLower();
                    if (ExtensionFile == ".pdf" || ExtensionFile == ".caj")
                    {
                        Aspose.Pdf.Facades.PdfFileInfo PdfInfo = new Aspose.Pdf.Facades.PdfFileInfo();
                        PdfInfo.BindPdf(filePathList[i]);
                        if (PdfInfo.IsEncrypted)
                        {
                            try
                            {
                                //加密的文件没有空密码，所以直接打开报错
                                Aspose.Pdf.Document pdfDoc = new Aspose.Pdf.Document(filePathList[i]);
                                pageNum = pdfDoc.Pages.Count;
                                pdfDoc.FreeMemory();
                                pdfDoc.Dispose();
                            }
                            catch
                            {
                                pageNum = 0;
                            }
                        }
                        else
                        {
                            Aspose.Pdf.Document pdfDoc = new Aspose.Pdf.Document(filePathList[i]);
                            pageNum = pdfDoc.Pages.Count;
                            pdfDoc.FreeMemory();
                            pdfDoc.Dispose();
                        }
                        PdfInfo.Close();
                    }
                    else if (ExtensionFile == ".doc" || ExtensionFile == ".docx" || ExtensionFile == ".wps")
                    {
                        pageNum = new Aspose.Words.Document(filePathList[i]).PageCount;
                    }
                    else if (ExtensionFile == ".ppt" || ExtensionFile == ".pptx" || ExtensionFile == ".dps")
                    {
                        Presentation pptFile = new Presentation(filePathList[i]);
                        pageNum = pptFile.Slides.Count;
                        pptFile.Dispose();
                    }
                    else if (ExtensionFile == ".xls" || ExtensionFile == ".xlsx" || ExtensionFile == ".et")
                    {
                        Workbook excelFile = new Workbook(filePathList[i]);
                        pageNum = excelFile.Worksheets.Count;
                        excelFile.Dispose();
                    }
                }
                catch
                {
                    pageNum = -1;
                }
                result.Add(pageNum.ToString());
            }
            string strResult = string.Join("|", result.ToArray());
            Console.Write(strResult);
            // The same '|'-joined string printed to the console is stored under key pagenum in
            // section filepagenum.
            iniHelp.Write(iniPath, "filepagenum", "pagenum", strResult, "");
            return 1;
        }

        /// <summary>
        /// Finds the logical disk whose Caption equals logicalDisk, ignoring case (for example
        /// "C:"), and returns its volume serial number converted from hexadecimal to a signed
        /// decimal string.
        /// </summary>
        private static string get_SetupDisk_code(string logicalDisk)
        {
            string deviceID = string.Empty;
            try
            {
                System.Management.ManagementClass cimobject1 = new ManagementClass("Win32_LogicalDisk");
                ManagementObjectCollection moc = cimobject1.GetInstances();
                int i = 0;
                // Every disk is checked; if several matched, the last one would win.
                foreach (ManagementObject mo in moc)
                {
                    if (((string)mo["Caption"]).ToUpper() == logicalDisk.ToUpper())
                    {
                        deviceID = (string)mo["VolumeSerialNumber"];
                    }
                    i++;
                }
            }
            catch (Exception)
            {
                // A WMI failure substitutes a fixed hexadecimal string, which is then converted
                // the same way.
                deviceID = "12D85F3";
            }
            // Convert.ToInt32 with base 16 reads the digits as a 32-bit two's-complement value:
            // "1A" gives "26" and "FFFFFFFF" gives "-1".
            Int32 ig = Convert.ToInt32(deviceID, 16);
            deviceID = ig.ToString();
            return deviceID;
        }


        /// <summary>
        ///  批量获取文件首页宽高,多个文件以|进行分割
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="iniPath">结果写入的ini文件路径</param>
        public static int getFileFirstPageWH(string filePath, string iniPath)
        {
            // As in GetFilePagesByFile, the INI folder is created first when the path names one.
            string folderPath = Path.GetDirectoryName(iniPath);
            if (!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            List<string> result = new List<string>();
            string[] filePathList = filePath.Split('|');
            for (int i = 0; i < filePathList.Length; i++)
            {
                // Set for each file, so a missing file, an unknown type or a failed read gives an
                // empty entry.
                string SigleContent = "";
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), filePathList[i]);
                try
                {
                    if (!File.Exists(filePathList[i]))
                    {
                        result.Add(SigleContent);
                        continue;
                    }
                    string ExtensionFile = Path.GetExtension(filePathList[i]).ToLower();
                    if (ExtensionFile == ".pdf" || ExtensionFile == ".caj")
                    {
                        Aspose.Pdf.Facades.PdfFileInfo PdfInfo = new Aspose.Pdf.Facades.PdfFileInfo();
                        PdfInfo.BindPdf(filePathList[i]);
                        Aspose.Pdf.Document pdfDoc;
                        // An encrypted PDF that cannot be opened without a password gives a width
                        // and height of -1.
                        if (PdfInfo.IsEncrypted)
                        {
                            try
                            {
                                //加密的文件没有空密码，所以直接打开报错
                                pdfDoc = new Aspose.Pdf.Document(filePathList[i]);
                                // The size comes from the bleed box of page 1; each entry is two
                                // lines, firstpageWidth=W and firstpageHeight=H, joined by CRLF.
                                SigleContent = string.Format("firstpageWidth={0}\r\nfirstpageHeight={1}", pdfDoc.Pages[1].BleedBox.Width.ToString(), pdfDoc.Pages[1].BleedBox.Height.ToString());
                                pdfDoc.FreeMemory();
                                pdfDoc.Dispose();
                            }
                            catch
                            {
                                SigleContent = string.Format("firstpageWidth={0}\r\nfirstpageHeight={1}", -1, -1);
                            }
                        }
                        else
                        {
                            pdfDoc = new Aspose.Pdf.Document(filePathList[i]);
                            SigleContent = string.Format("firstpageWidth={0}\r\nfirstpageHeight={1}", pdfDoc.Pages[1].BleedBox.Width.ToString(), pdfDoc.Pages[1].BleedBox.Height.ToString());
                            pdfDoc.FreeMemory();
                            pdfDoc.Dispose();
                        }
                        PdfInfo.Close();
                    }
                    else if (ExtensionFile == ".doc" || ExtensionFile == ".docx" || ExtensionFile == ".wps")
                    {
                        // GetPageInfo takes a 0-based page index, so 0 is the first page, and the
                        // sizes are in points.
                        PageInfo pi = new Aspose.Words.Document(filePathList[i]).GetPageInfo(0);
                        SigleContent = string.Format("firstpageWidth={0}\r\nfirstpageHeight={1}", pi.WidthInPoints.ToString(), pi.HeightInPoints.ToString());
                    }
                    else if (ExtensionFile == ".ppt" || ExtensionFile == ".pptx" || ExtensionFile == ".dps")
                    {
                        Presentation presentation = new Presentation(filePathList[i]);
                        // A presentation has one slide size shared by every slide, so that size is
                        // reported.
                        SigleContent = string.Format("firstpageWidth={0}\r\nfirstpageHeight={1}", presentation.SlideSize.Size.Width.ToString(), presentation.SlideSize.Size.Height.ToString());
                        presentation.Dispose();
                    }
                    else if (ExtensionFile == ".xls" || ExtensionFile == ".xlsx" || ExtensionFile == ".et")
                    {
                        Workbook excelFile = new Workbook(filePathList[i]);
                        //装换参数
                        Aspose.Cells.PdfSaveOptions pdfOptions = new Aspose.Cells.PdfSaveOptions()
                        {
                            //每个工作表输出为一页
                            OnePagePerSheet = true,
                            //标准导出方式
                            OptimizationType = Aspose.Cells.Rendering.PdfOptimizationType.Standard,
                            //所有列显示在一页中，所有表格，显示到一页对象的数据中
                            AllColumnsInOnePagePerSheet = true
                        };
                        //创建流对象
                        MemoryStream pdfStream = new MemoryStream();

                        excelFile.Save(pdfStream, pdfOptions);

                        // The stream is rewound after saving, so the PDF is read from its start.
                        pdfStream.Position = 0;
                        Aspose.Pdf.Document PdfFile_xls = new Aspose.Pdf.Document(pdfStream);
                        Aspose.Pdf.Page p = PdfFile_xls.Pages[1];
                        SigleContent = string.Format("firstpageWidth={0}\r\nfirstpageHeight={1}", p.BleedBox.Width.ToString(), p.BleedBox.Height.ToString());
                        PdfFile_xls.Dispose();
                        excelFile.Dispose();
                    }
                }
                catch
                {
                }
                // A failed read leaves the entry empty rather than -1, unlike the page-count
                // methods.
                result.Add(SigleContent);
            }
            string strResult = string.Join("|", result.ToArray());
            Console.Write(strResult);
            // The stored value starts with CRLF; with two files it reads
            // "\r\nfirstpageWidth=595\r\nfirstpageHeight=842|firstpageWidth=...". This method
            // returns 0, while the page-count methods return 1.
            iniHelp.Write(iniPath, "filepagenum", "firstpageInfo", "\r\n" + strResult, "");
            return 0;
        }

    }
}
