using System.IO;
using Aspose.Pdf;
using Aspose.Pdf.Devices;

namespace PubMethod
{
    /// <summary>
    /// Makes a "scanned" copy of a PDF: every page becomes an image of itself.
    /// </summary>
    public class ScanPdf
    {
        /// <summary>
        /// A new PDF whose pages are 150 dpi JPEG images of the source pages, each at its page's
        /// size; null when the conversion fails.
        /// </summary>
        public static Document ToScanPdf(Document pdf)
        {
            try
            {
                Document scan = new Document();
                JpegDevice device = new JpegDevice(new Resolution(150), 100);
                for (int i = 1; i <= pdf.Pages.Count; i++)
                {
                    double width = pdf.Pages[i].Rect.Width;
                    double height = pdf.Pages[i].Rect.Height;
                    MemoryStream ms = new MemoryStream();
                    device.Process(pdf.Pages[i], ms);
                    ms.Position = 0;

                    Page page = scan.Pages.Add();
                    page.SetPageSize(width, height);
                    ImageStamp stamp = new ImageStamp(ms);
                    stamp.Background = true;
                    stamp.XIndent = 0;
                    stamp.YIndent = 0;
                    stamp.Width = width;
                    stamp.Height = height;
                    page.AddStamp(stamp);
                }
                return scan;
            }
            catch
            {
                return null;
            }
        }
    }
}
