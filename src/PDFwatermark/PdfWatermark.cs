using System;
using System.IO;
using Aspose.Pdf;

namespace PDFwatermark
{
    /// <summary>
    /// Puts a text or image watermark on every page of a PDF and saves it.
    /// </summary>
    public class PdfWatermark
    {
        /// <summary>
        /// Marks every page with waterCon and saves to outPath; 0 on success, -1 on failure.
        /// waterCon is an image file's path when waterType is 2 or more and the file exists, and a
        /// text otherwise. tempFolder is not needed.
        /// </summary>
        public static int WaterMark(Document pdf, int waterType, string waterCon, string outPath, string tempFolder)
        {
            return WaterMark(pdf, waterType, waterCon, outPath, tempFolder, 0, 0);
        }

        /// <summary>
        /// As above; width and height (in points, e.g. the slide size), where above 0, stand for
        /// the page size when placing the mark.
        /// </summary>
        public static int WaterMark(Document pdf, int waterType, string waterCon, string outPath, string tempFolder, float width, float height)
        {
            try
            {
                bool isImage = waterType >= 2 && File.Exists(waterCon);
                int imgW = 0;
                int imgH = 0;
                if (isImage)
                {
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(waterCon))
                    {
                        imgW = img.Width;
                        imgH = img.Height;
                    }
                }
                for (int i = 1; i <= pdf.Pages.Count; i++)
                {
                    Page page = pdf.Pages[i];
                    double pageW = width > 0 ? width : page.Rect.Width;
                    double pageH = height > 0 ? height : page.Rect.Height;
                    Stamp stamp;
                    if (isImage)
                    {
                        // The image keeps its own size, shrunk to fit the page where larger.
                        double scale = Math.Min(1, Math.Min(pageW / imgW, pageH / imgH));
                        stamp = new ImageStamp(waterCon);
                        stamp.Width = imgW * scale;
                        stamp.Height = imgH * scale;
                        stamp.Opacity = 0.5;
                    }
                    else
                    {
                        TextStamp textStamp = new TextStamp(waterCon);
                        textStamp.TextState.FontSize = (float)(Math.Min(pageW, pageH) / 12);
                        textStamp.RotateAngle = 45;
                        textStamp.Opacity = 0.3;
                        stamp = textStamp;
                    }
                    stamp.HorizontalAlignment = HorizontalAlignment.Center;
                    stamp.VerticalAlignment = VerticalAlignment.Center;
                    page.AddStamp(stamp);
                }
                pdf.Save(outPath);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }
}
