using System;
using Aspose.Words;
using Aspose.Cells;
using Aspose.Slides;
using System.Management;

namespace PubOperate
{
    /// <summary>
    /// 根据不同的类型保存字符串信息到本地文件中
    /// </summary>
    public class SaveFile
    {
        /// <summary>
        /// 根据参数内容，进行不同文件类型的保存
        /// <param name="type">文件保存类型</param>
        /// <param name="outfile">文件输出路径</param>
        /// <param name="content">文件输出内容</param>
        /// </summary>
        public static int Save2LocalFiles(string type,string outfile,string content)
        {
            // Any type other than "doc" or "xlsx" writes nothing and returns -1.
            if ("doc" == type)
            {
                //把内容保存到word
                Document wordFile_doc = new Document();
                DocumentBuilder db = new DocumentBuilder(wordFile_doc);
                db.Write(content);
                wordFile_doc.Save(outfile);
            }
            else if ("xlsx" == type)
            {
                //把内容保存到excel
                Workbook wk = new Workbook();
                Cells cells = wk.Worksheets[0].Cells;
                // Each line end, "\r\n" or "\n", ends one row.
                string[] lines = content.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Each line goes into column A, one row per line, starting at row 0.
                    cells[i, 0].PutValue(lines[i]);
                }
                wk.Save(outfile);
            }
            else
            {
                return -1;
            }
            return 0;
        }
    }
}
