using System;
using System.Collections.Generic;
using Aspose.Pdf;
using PubMethod;

namespace PDFwatermarkMethod
{
    /// <summary>
    /// Tiles an image watermark over PDF pages.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Stamps the image in a grid on the pages of pageRange (all pages when it selects none),
        /// in place: rowCount rows, as many square-ish columns as fit, each tile scale% of its
        /// cell and centred in it, with tileOpacity% opacity and turned by rotation degrees.
        /// The range counts from page startPageIndex ("1": as it is).
        /// </summary>
        public static void addPdfWaterImage(Document pdf, string pageRange, string imagePath, string rowCount, string tileOpacity, string rotation, string scale, string startPageIndex)
        {
            int rows = int.Parse(rowCount);
            double opacity = int.Parse(tileOpacity) / 100.0;
            double angle = int.Parse(rotation);
            double tileScale = int.Parse(scale) / 100.0;
            int offset = int.Parse(startPageIndex) - 1;
            int imgW;
            int imgH;
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(imagePath))
            {
                imgW = img.Width;
                imgH = img.Height;
            }

            List<int> pages = Fpagenum.GetPage(pageRange, pdf.Pages.Count - offset);
            if (pages.Count == 0)
            {
                for (int p = 1; p <= pdf.Pages.Count - offset; p++)
                {
                    pages.Add(p);
                }
            }
            foreach (int p in pages)
            {
                Page page = pdf.Pages[p + offset];
                double pageW = page.Rect.Width;
                double pageH = page.Rect.Height;
                double cellH = pageH / rows;
                int cols = Math.Max(1, (int)Math.Round(pageW / cellH));
                double cellW = pageW / cols;
                double fit = tileScale * Math.Min(cellW / imgW, cellH / imgH);
                double tileW = imgW * fit;
                double tileH = imgH * fit;
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        ImageStamp stamp = new ImageStamp(imagePath);
                        stamp.Width = tileW;
                        stamp.Height = tileH;
                        stamp.XIndent = c * cellW + (cellW - tileW) / 2;
                        stamp.YIndent = r * cellH + (cellH - tileH) / 2;
                        stamp.Opacity = opacity;
                        stamp.RotateAngle = angle;
                        page.AddStamp(stamp);
                    }
                }
            }
        }
    }
}
