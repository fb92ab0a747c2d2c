/*
 * Checks a batch of files against a batch of passwords by trying to open each one as a PDF with
 * Aspose.Pdf, all inside the constructor. Paths and passwords are paired by position after both
 * are split on '|', and one code per file is printed to the console, joined by '|'.
 */
using System;
using System.Collections.Generic;
using PubMethod;

namespace PubOperate
{
    /// <summary>
    /// 检测文件密码是否正确
    /// </summary>
    public class CheckCipher
    {
        /// <summary>
        /// 1、功能：检测文件密码是否正确
        /// 2、参数1：文件路径（以|进行多文件拆分）
        /// 3、参数2：文件密码（以|进行多文件拆分，如果无密码值，为noPwd）
        /// 4、检测结果以控制台返回：正常：0，密码错误：-1，多个以|进行拆分
        /// </summary>
        /// <param name="filesPath">文件路径（以|进行多文件拆分）</param>
        /// <param name="filesPwd">文件密码（以|进行多文件拆分，如果无密码值，为noPwd）</param>
        public CheckCipher(string filesPath, string filesPwd)
        {
            string[] pathList = filesPath.Split('|');
            string[] pwdList = filesPwd.Split('|');
            List<string> result = new List<string>();
            // Both lists must have the same length; otherwise nothing is printed and intResult is
            // set to -1, while a matched batch leaves intResult at its default 0.
            if (pathList.Length == pwdList.Length && pathList.Length > 0)
            {
                for (int i = 0; i < pathList.Length; i++)
                {
                    // Any exception while opening or reading a file is caught below and recorded
                    // as -1 for that file. Example: paths "a.pdf|b.pdf" with passwords "noPwd|x"
                    // print "0|-1" when a.pdf opens with pages and b.pdf fails to open.
                    try
                    {
                        Aspose.Pdf.Document AsposePdfDoc = new Aspose.Pdf.Document(pathList[i], pwdList[i]);
                        // A file that opens with zero pages is reported as -1, so the output keeps
                        // one entry per input.
                        if (AsposePdfDoc.Pages.Count > 0)
                        {
                            result.Add("0");
                        }
                        else
                        {
                            result.Add("-1");
                        }
                        AsposePdfDoc.FreeMemory();
                        AsposePdfDoc.Dispose();
                    }
                    catch
                    {
                        //文件读取错误
                        result.Add("-1");
                    }
                }
                Console.Write(string.Join("|", result.ToArray()));
            }
            else
            {
                intResult = -1;
            }
        }

        /// <summary>
        /// 检测结果
        /// </summary>
        public int intResult;
    }
}
