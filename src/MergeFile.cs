/*
 * Combines a '|'-separated list of input files into one output file, in list order, and deletes
 * the inputs it used. The output extension chooses the branch: Word inputs are appended into one
 * .doc or .docx, every sheet of the Excel inputs is copied into one .xlsx, and text inputs are
 * joined line by line into a .txt or .srt. Inputs that do not exist are skipped.
 */
using System;
using System.IO;
using Aspose.Words;
using Aspose.Cells;
using Aspose.Slides;
using System.Management;
using PubMethod;

namespace PubOperate
{
    /// <summary>
    /// 把识别的图像文件，整理到一个文件中
    /// </summary>
    public class MergeFile
    {
        /// <summary>
        /// 按照列表顺序，把多个文件整理成一个文件，整理后删除源文件
        /// <param name="Infiles">要整理到一起的文件路径，以|分割</param>
        /// <param name="outfile">输出文件路径</param>
        /// </summary>
        public static int MergeAllFiles(string Infiles, string outfile)
        {
            // A null or empty argument returns -1 before anything is read or written.
            if (string.IsNullOrEmpty(Infiles) || string.IsNullOrEmpty(outfile))
            {
                //返回状态：-1，真正执行了输入参数不规范。
                return -1;
            }
            string[] NewInfiles = Infiles.Split('|');
            // Any other output extension passes every branch, writes nothing, deletes nothing and
            // returns 0.
            if (outfile.ToLower().EndsWith(".doc") || outfile.ToLower().EndsWith(".docx"))
            {
                Document wordFile = new Document();
                // These hold the running maximum page size in points, starting at 600 by 800.
                double iPageWidth = 600;
                double iPageHeight = 800;
                // The new document's default content is removed, so the output holds only the
                // appended documents.
                wordFile.RemoveAllChildren();
                for (int i = 0; i < NewInfiles.Length; i++)
                {
                    string SigleWordFile = NewInfiles[i];
                    if (File.Exists(SigleWordFile))
                    {
                        FileStream TheFileStream = new FileStream(SigleWordFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        Document subDoc = new Document(TheFileStream);
                        DocumentBuilder words = new DocumentBuilder(subDoc);

                        // Each input either raises the running maximum or is resized up to it; the
                        // builder sits at the document start, so this reads and sets the first
                        // section of the input. Example: 595x842 is widened to 600 and raises the
                        // height to 842; a later 612x792 raises the width to 612 and is made 842
                        // high.
                        if (iPageWidth < words.PageSetup.PageWidth)
                        {
                            iPageWidth = words.PageSetup.PageWidth;
                        }
                        else
                        {
                            words.PageSetup.PageWidth = iPageWidth;
                        }
                        //20200423调整，页面高度调整
                        if (iPageHeight < words.PageSetup.PageHeight)
                        {
                            iPageHeight = words.PageSetup.PageHeight;
                        }
                        else
                        {
                            words.PageSetup.PageHeight = iPageHeight;
                        }
                        // KeepSourceFormatting keeps each input's styles as they were in that
                        // file.
                        wordFile.AppendDocument(subDoc, ImportFormatMode.KeepSourceFormatting);
                        TheFileStream.Close();
                        TheFileStream.Dispose();
                    }
                }
                if (outfile.ToLower().EndsWith(".doc"))
                {
                    wordFile.Save(outfile, Aspose.Words.SaveFormat.Doc);
                }
                else
                {
                    wordFile.Save(outfile, Aspose.Words.SaveFormat.Docx);
                }
                // Source files are deleted only once the merged file is saved; a failure before
                // that leaves every input in place.
                foreach (string SigleWordFile in NewInfiles)
                {
                    try
                    {
                        if (System.IO.File.Exists(SigleWordFile))
                        {
                            System.IO.File.Delete(SigleWordFile);
                        }
                    }
                    catch { }
                }
                //Word整理结束
            }
            else if (outfile.ToLower().EndsWith(".xlsx"))
            {
                Workbook xlsFile = new Workbook();
                // The default sheets are cleared so the output holds only copied sheets.
                xlsFile.Worksheets.Clear();
                int nSheetNum = 0;
                for (int i = 0; i < NewInfiles.Length; i++)
                {
                    string SigleExcelFile = NewInfiles[i];
                    if (File.Exists(SigleExcelFile))
                    {
                        FileStream TheFileStream = new FileStream(SigleExcelFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        Workbook subDoc = new Workbook(TheFileStream);
                        for (int sheetIndex = 0; sheetIndex < subDoc.Worksheets.Count; sheetIndex++)
                        {
                            // Sheets are named by a running number across all inputs: two sheets
                            // in the first file and one in the second give sheets "1", "2" and
                            // "3".
                            nSheetNum++;
                            string strNewSheetName = nSheetNum.ToString();
                            xlsFile.Worksheets.Add(strNewSheetName);
                            xlsFile.Worksheets[strNewSheetName].Copy(subDoc.Worksheets[sheetIndex]);
                        }
                        TheFileStream.Close();
                        TheFileStream.Dispose();
                        subDoc.Dispose();
                    }
                }
                // Save picks the format from the output path, here .xlsx.
                xlsFile.Save(outfile);
                foreach (string SigleExcelFile in NewInfiles)
                {
                    try
                    {
                        if (System.IO.File.Exists(SigleExcelFile))
                        {
                            System.IO.File.Delete(SigleExcelFile);
                        }
                    }
                    catch { }
                }
                //Excel整理结束
            }
            else if (outfile.ToLower().EndsWith(".txt")|| outfile.ToLower().EndsWith(".srt"))
            {
                //TXT整理
                FileStream TheFileStream = new FileStream(outfile, FileMode.Create); StreamWriter streamWriter = new StreamWriter(TheFileStream);
                // The output is created or emptied before any input is read, so it exists even
                // when no input is found.
                for (int i = 0; i < NewInfiles.Length; i++)
                {
                    string filepath = NewInfiles[i];
                    if (File.Exists(filepath))
                    {
                        //防止乱码，采用默认编码
                        StreamReader sr = new StreamReader(filepath, System.Text.Encoding.Default);
                        string line;
                        // ReadLine drops each line end, and each line is written back with CRLF,
                        // so every line, the last one included, ends in CRLF in the output.
                        while ((line = sr.ReadLine()) != null)
                        {
                            streamWriter.Write(line);
                            //按行读取，换行后以加回车换行符
                            streamWriter.Write("\r\n");
                        }
                        sr.Close();
                        sr.Dispose();
                        // Unlike in the Word and Excel branches, a text input is deleted as soon
                        // as it has been copied, before the output is flushed.
                        try
                        {
                            if (System.IO.File.Exists(filepath))
                            {
                                System.IO.File.Delete(filepath);
                            }
                        }
                        catch { }
                    }
                }
                streamWriter.Flush();
                streamWriter.Close();
                TheFileStream.Close();
            }
            // 0 is returned for every branch that finishes, whether or not any input existed.
            return 0;
        }
    }
}
