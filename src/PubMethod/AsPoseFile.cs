using System;
using System.IO;

namespace PubMethod
{
    /// <summary>
    /// Loads a file into the field that fits its extension; the others stay null.
    /// </summary>
    public class AsPoseFile
    {
        public Aspose.Pdf.Document pdfFile;
        public Aspose.Words.Document wordFile;
        public Aspose.Cells.Workbook excelFile;
        public Aspose.Slides.Presentation pptFile;

        /// <summary>
        /// opened is true only when a file was loaded; a missing file, an unknown extension, a wrong
        /// password or an unreadable file leave it false.
        /// </summary>
        public AsPoseFile(string filePath, string iniPath, string filePwd, ref bool opened)
        {
            opened = false;
            try
            {
                string ext = Path.GetExtension(filePath).ToLower();
                if (ext == ".pdf" || ext == ".caj")
                {
                    pdfFile = string.IsNullOrEmpty(filePwd) ? new Aspose.Pdf.Document(filePath) : new Aspose.Pdf.Document(filePath, filePwd);
                }
                else if (ext == ".doc" || ext == ".docx" || ext == ".wps")
                {
                    wordFile = new Aspose.Words.Document(filePath);
                }
                else if (ext == ".xls" || ext == ".xlsx" || ext == ".et")
                {
                    excelFile = new Aspose.Cells.Workbook(filePath);
                }
                else if (ext == ".ppt" || ext == ".pptx" || ext == ".dps")
                {
                    pptFile = new Aspose.Slides.Presentation(filePath);
                }
                opened = pdfFile != null || wordFile != null || excelFile != null || pptFile != null;
            }
            catch (Exception ex)
            {
                pubMethod.writelog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), DateTime.Now.ToString() + "：AsPoseFile：" + filePath + "：" + ex.Message);
            }
        }
    }
}
