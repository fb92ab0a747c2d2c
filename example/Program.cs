using System;
using System.IO;
using PubOperate;

namespace Example
{
    /// <summary>
    /// Prints a document's page count, converts it (Word, workbook or slides) to PDF in a folder,
    /// and prints the INI file that the conversion wrote.
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: mono Example.exe FILE OUTPUT_FOLDER");
                return 2;
            }
            string file = Path.GetFullPath(args[0]);
            string outDir = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(outDir);
            string ini = Path.Combine(outDir, Path.GetFileNameWithoutExtension(file) + ".ini");

            Console.Write("pages: ");
            GetFilePageCount.GetFilePages(file);
            Console.WriteLine();

            ToPdf toPdf = new ToPdf("file2pdf", file, outDir, ini, "", Path.GetTempPath(), "pdf", "", 0, "", "1", "0");
            Console.WriteLine("intResult: " + toPdf.intResult);
            Console.WriteLine(File.Exists(ini) ? File.ReadAllText(ini) : "(no INI written)");
            return toPdf.intResult;
        }
    }
}
