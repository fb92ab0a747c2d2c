// Stand-in for Aspose.Pdf written for this project (not Aspose code): the types and members that
// PubOperate calls, handing on to PdfPig 0.1.16. Opening (with password), page count and sizes,
// text per page, images, copying/adding/deleting pages, image and text stamps and saving PDF are
// real. Plain only: page to image draws the page's letters (DejaVu Sans, black) and images on a white
// bitmap; .docx/.xlsx/.html output holds only the pages' text, line by line; page rotation (/Rotate)
// and annotations' appearance images are ignored.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Graphics.Operations.SpecialGraphicsState;
using UglyToad.PdfPig.Writer;
using PigPage = UglyToad.PdfPig.Content.Page;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Encoder = System.Drawing.Imaging.Encoder;

namespace Aspose.Pdf
{
    /// <summary>Formats for Document.Save(path, format).</summary>
    public enum SaveFormat { Pdf, Html }

    /// <summary>Horizontal placement of a stamp.</summary>
    public enum HorizontalAlignment { None, Left, Center, Right }

    /// <summary>Vertical placement of a stamp.</summary>
    public enum VerticalAlignment { None, Top, Center, Bottom }

    /// <summary>A rectangle in points.</summary>
    public class Rectangle
    {
        internal Rectangle(double llx, double lly, double urx, double ury) { LLX = llx; LLY = lly; URX = urx; URY = ury; }
        public double LLX { get; private set; }
        public double LLY { get; private set; }
        public double URX { get; private set; }
        public double URY { get; private set; }
        public double Width { get { return URX - LLX; } }
        public double Height { get { return URY - LLY; } }
    }

    /// <summary>Page margins (only kept).</summary>
    public class MarginInfo
    {
        public double Top { get; set; }
        public double Bottom { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
    }

    /// <summary>Page settings (only kept).</summary>
    public class PageInfo
    {
        public MarginInfo Margin { get; set; } = new MarginInfo();
    }

    /// <summary>Base of the options for Document.Save(stream, options).</summary>
    public abstract class SaveOptions { }

    /// <summary>Save as a Word document; the options are only kept: the output is the pages' text.</summary>
    public class DocSaveOptions : SaveOptions
    {
        public enum DocFormat { Doc, DocX }
        public enum RecognitionMode { Textbox, Flow }
        public DocFormat Format { get; set; }
        public bool RecognizeBullets { get; set; }
        public bool AddReturnToLineEnd { get; set; }
        public bool TryMergeAdjacentSameBackgroundImages { get; set; }
        public RecognitionMode Mode { get; set; }
        public int ImageResolutionX { get; set; }
        public int ImageResolutionY { get; set; }
    }

    /// <summary>Save as an .xlsx workbook; the options are only kept: the output is the pages' text.</summary>
    public class ExcelSaveOptions : SaveOptions
    {
        public bool UniformWorksheets { get; set; }
        public bool MinimizeTheNumberOfWorksheets { get; set; }
    }

    /// <summary>A PDF document: a list of pages, each copied from an opened PDF or blank.</summary>
    public class Document : IDisposable
    {
        public Document() { Pages = new PageCollection(); }
        public Document(string path) : this(File.ReadAllBytes(path), null) { }
        public Document(string path, string password) : this(File.ReadAllBytes(path), password) { }
        public Document(Stream stream) : this(Streams.ReadAll(stream), null) { }

        private Document(byte[] bytes, string password) : this()
        {
            ParsingOptions options = new ParsingOptions();
            if (!string.IsNullOrEmpty(password))
            {
                options.Password = password;
            }
            // The PdfPig document stays open as long as pages (or their copies) refer to it.
            PdfDocument source = PdfDocument.Open(bytes, options);
            for (int i = 1; i <= source.NumberOfPages; i++)
            {
                Pages.List.Add(new Page(source, i));
            }
        }

        public PageCollection Pages { get; private set; }

        public void Save(string path) { File.WriteAllBytes(path, BuildPdf()); }

        public void Save(string path, SaveFormat format)
        {
            if (format == SaveFormat.Pdf)
            {
                Save(path);
                return;
            }
            // name.html, then the folder name_files with style.css written last.
            string stem = path.EndsWith(".html", StringComparison.OrdinalIgnoreCase) ? path.Substring(0, path.Length - 5) : path;
            string folder = stem + "_files";
            StringBuilder html = new StringBuilder("<!DOCTYPE html>\r\n<html>\r\n<head>\r\n<meta charset=\"utf-8\">\r\n");
            html.AppendFormat("<title>{0}</title>\r\n<link rel=\"stylesheet\" href=\"{1}/style.css\">\r\n</head>\r\n<body>\r\n",
                WebUtility.HtmlEncode(Path.GetFileName(stem)), Uri.EscapeDataString(Path.GetFileName(folder)));
            foreach (Page page in Pages.List)
            {
                html.Append("<div class=\"page\">\r\n");
                foreach (string line in page.TextLines())
                {
                    html.AppendFormat("<p>{0}</p>\r\n", WebUtility.HtmlEncode(Clean(line)));
                }
                html.Append("</div>\r\n");
            }
            html.Append("</body>\r\n</html>\r\n");
            File.WriteAllText(path, html.ToString(), new UTF8Encoding(false));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "style.css"),
                "body { background: #eee; font-family: sans-serif; }\r\n.page { background: #fff; margin: 1em auto; padding: 2em; max-width: 50em; }\r\np { margin: 0; white-space: pre-wrap; }\r\n");
        }

        /// <summary>Writes a .docx (DocSaveOptions) or .xlsx (ExcelSaveOptions) with the pages' text into the stream from its start.</summary>
        public void Save(Stream stream, SaveOptions options)
        {
            Streams.Restart(stream);
            if (options is ExcelSaveOptions)
            {
                NPOI.XSSF.UserModel.XSSFWorkbook book = new NPOI.XSSF.UserModel.XSSFWorkbook();
                NPOI.SS.UserModel.ISheet sheet = book.CreateSheet("Sheet1");
                int row = 0;
                foreach (string line in Pages.List.SelectMany(p => p.TextLines()))
                {
                    string text = Clean(line);
                    sheet.CreateRow(row++).CreateCell(0).SetCellValue(text.Length > 32767 ? text.Substring(0, 32767) : text);
                }
                book.Write(stream, true);
                return;
            }
            using (DocumentFormat.OpenXml.Packaging.WordprocessingDocument word = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                W.Body body = new W.Body();
                for (int i = 0; i < Pages.List.Count; i++)
                {
                    if (i > 0)
                    {
                        body.Append(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
                    }
                    foreach (string line in Pages.List[i].TextLines())
                    {
                        body.Append(new W.Paragraph(new W.Run(new W.Text(Clean(line)) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
                    }
                }
                word.AddMainDocumentPart().Document = new W.Document(body);
            }
        }

        /// <summary>Drops the pages' cached PdfPig data; it is read again when needed.</summary>
        public void FreeMemory()
        {
            foreach (Page page in Pages.List)
            {
                page.FreeMemory();
            }
        }

        public void Dispose() { FreeMemory(); }

        internal byte[] BuildPdf()
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = null;
            foreach (Page page in Pages.List)
            {
                PdfPageBuilder pb;
                if (page.Source == null)
                {
                    pb = builder.AddPage(page.Box.Width, page.Box.Height);
                }
                else if (page.Resized)
                {
                    // PdfPig keeps a copied page's own MediaBox, so a resized page gets a new page of that size with the content copied in.
                    pb = builder.AddPage(page.Box.Width, page.Box.Height);
                    pb.CopyFrom(page.Pig);
                }
                else
                {
                    pb = builder.AddPage(page.Source, page.Number);
                }
                foreach (Stamp stamp in page.Stamps)
                {
                    if (stamp.Background)
                    {
                        pb.SelectContentStream(0);
                        pb.NewContentStreamBefore();
                    }
                    else
                    {
                        pb.SelectContentStream(pb.ContentStreams.Count - 1);
                        pb.NewContentStreamAfter();
                    }
                    if (stamp is TextStamp && font == null)
                    {
                        font = builder.AddStandard14Font(Standard14Font.Helvetica);
                    }
                    stamp.Write(pb, page, font);
                }
            }
            if (Pages.List.Count == 0)
            {
                builder.AddPage(595, 842);
            }
            return builder.Build();
        }

        /// <summary>The text without characters that XML cannot hold.</summary>
        internal static string Clean(string text)
        {
            return new string(text.Where(c => c == '\t' || c >= ' ' && c != '\uFFFE' && c != '\uFFFF').ToArray());
        }
    }

    /// <summary>The pages of a document; numbers are 1-based.</summary>
    public class PageCollection
    {
        internal List<Page> List = new List<Page>();

        public int Count { get { return List.Count; } }

        public Page this[int number] { get { return List[number - 1]; } }

        /// <summary>Appends a blank A4 page.</summary>
        public Page Add()
        {
            Page page = new Page(null, 0);
            List.Add(page);
            return page;
        }

        /// <summary>Appends a copy of the page (with its stamps).</summary>
        public Page Add(Page page)
        {
            Page copy = page.Copy();
            List.Add(copy);
            return copy;
        }

        public void Add(PageCollection pages)
        {
            foreach (Page page in pages.List.ToArray())
            {
                Add(page);
            }
        }

        /// <summary>Deletes the pages with these 1-based numbers.</summary>
        public void Delete(int[] numbers)
        {
            List = List.Where((p, i) => !numbers.Contains(i + 1)).ToList();
        }

        public void Delete() { List.Clear(); }
    }

    /// <summary>A page: a page of an opened PDF (or blank), its size and its stamps.</summary>
    public class Page : IDisposable
    {
        internal PdfDocument Source;
        internal int Number;
        internal bool Resized;
        internal List<Stamp> Stamps = new List<Stamp>();
        private Rectangle box;
        private PigPage pig;

        internal Page(PdfDocument source, int number)
        {
            Source = source;
            Number = number;
            if (source == null)
            {
                box = new Rectangle(0, 0, 595, 842);
            }
        }

        /// <summary>The PdfPig page, read when first needed; null for a blank page.</summary>
        internal PigPage Pig
        {
            get
            {
                if (pig == null && Source != null)
                {
                    pig = Source.GetPage(Number);
                }
                return pig;
            }
        }

        /// <summary>The visible page area (CropBox) in points.</summary>
        internal Rectangle Box
        {
            get
            {
                if (box == null)
                {
                    PdfRectangle r = Pig.CropBox.Bounds;
                    box = new Rectangle(r.Left, r.Bottom, r.Right, r.Top);
                }
                return box;
            }
        }

        public Rectangle BleedBox { get { return Box; } }

        public Rectangle Rect { get { return Box; } }

        public PageInfo PageInfo { get; set; } = new PageInfo();

        public Resources Resources { get { return new Resources(Pig); } }

        public AnnotationCollection Annotations
        {
            get
            {
                List<global::Aspose.Pdf.Annotations.Annotation> list = new List<global::Aspose.Pdf.Annotations.Annotation>();
                if (Pig != null)
                {
                    foreach (UglyToad.PdfPig.Annotations.Annotation a in Pig.GetAnnotations())
                    {
                        list.Add(a.Type == UglyToad.PdfPig.Annotations.AnnotationType.Stamp ? new global::Aspose.Pdf.Annotations.StampAnnotation() : new global::Aspose.Pdf.Annotations.Annotation());
                    }
                }
                return new AnnotationCollection(list);
            }
        }

        /// <summary>Sets the absorber's text to the page's text, a line ("\r\n" ended) per text line, top to bottom.</summary>
        public void Accept(Text.TextAbsorber absorber)
        {
            absorber.Text = string.Concat(TextLines().Select(l => l + "\r\n"));
        }

        /// <summary>Sets the page size; the content stays where it is, from the bottom left corner.</summary>
        public void SetPageSize(double width, double height)
        {
            box = new Rectangle(0, 0, width, height);
            Resized = Source != null;
        }

        public void AddStamp(Stamp stamp) { Stamps.Add(stamp); }

        public void FreeMemory() { pig = null; }

        public void Dispose() { FreeMemory(); }

        internal Page Copy()
        {
            Page copy = (Page)MemberwiseClone();
            copy.Stamps = new List<Stamp>(Stamps);
            MarginInfo m = PageInfo.Margin;
            copy.PageInfo = new PageInfo { Margin = new MarginInfo { Top = m.Top, Bottom = m.Bottom, Left = m.Left, Right = m.Right } };
            return copy;
        }

        /// <summary>The page's letters and text stamps grouped into lines along their baselines, top to bottom; a gap makes a space.</summary>
        internal List<string> TextLines()
        {
            List<Piece> pieces = new List<Piece>();
            if (Pig != null)
            {
                foreach (UglyToad.PdfPig.Content.Letter letter in Pig.Letters)
                {
                    PdfPoint s = letter.StartBaseLine, e = letter.EndBaseLine;
                    double angle = Math.Round(Math.Atan2(e.Y - s.Y, e.X - s.X) * 180 / Math.PI), a = angle * Math.PI / 180;
                    pieces.Add(new Piece { Angle = angle, Across = s.Y * Math.Cos(a) - s.X * Math.Sin(a), Start = s.X * Math.Cos(a) + s.Y * Math.Sin(a),
                        End = e.X * Math.Cos(a) + e.Y * Math.Sin(a), Size = Math.Max(letter.PointSize, 1), Y = s.Y, Text = letter.Value });
                }
            }
            foreach (TextStamp stamp in Stamps.OfType<TextStamp>())
            {
                double[] at = stamp.Place(this, stamp.Value.Length * stamp.Size * 0.5, stamp.Size);
                pieces.Add(new Piece { Across = at[1], Start = at[0], End = at[0] + stamp.Value.Length * stamp.Size * 0.5, Size = stamp.Size, Y = at[1], Text = stamp.Value });
            }
            List<List<Piece>> lines = new List<List<Piece>>();
            foreach (Piece piece in pieces.OrderBy(p => p.Angle).ThenByDescending(p => p.Across))
            {
                List<Piece> line = lines.Count > 0 ? lines[lines.Count - 1] : null;
                if (line == null || line[0].Angle != piece.Angle || line[0].Across - piece.Across > 0.5 * Math.Max(line[0].Size, piece.Size))
                {
                    lines.Add(line = new List<Piece>());
                }
                line.Add(piece);
            }
            List<string> result = new List<string>();
            foreach (List<Piece> line in lines.OrderByDescending(l => l.Max(p => p.Y)))
            {
                StringBuilder sb = new StringBuilder();
                double end = double.MinValue;
                foreach (Piece piece in line.OrderBy(p => p.Start))
                {
                    if (sb.Length > 0 && piece.Start - end > 0.2 * piece.Size && sb[sb.Length - 1] != ' ' && piece.Text != " ")
                    {
                        sb.Append(' ');
                    }
                    sb.Append(piece.Text);
                    end = piece.End;
                }
                string text = sb.ToString().Trim();
                if (text.Length > 0)
                {
                    result.Add(text);
                }
            }
            return result;
        }

        /// <summary>A letter or stamp text: its baseline's angle (degrees), distance across and start and end along that direction.</summary>
        private class Piece
        {
            public double Angle, Across, Start, End, Size, Y;
            public string Text;
        }
    }

    /// <summary>A page's resources: its images.</summary>
    public class Resources
    {
        private readonly PigPage page;

        internal Resources(PigPage page) { this.page = page; }

        public XImageCollection Images
        {
            get { return new XImageCollection(page == null ? new List<XImage>() : page.GetImages().Select(i => new XImage(i)).ToList()); }
        }
    }

    /// <summary>The images of a page; 1-based.</summary>
    public class XImageCollection
    {
        private readonly List<XImage> images;

        internal XImageCollection(List<XImage> images) { this.images = images; }

        public int Count { get { return images.Count; } }

        public XImage this[int number] { get { return images[number - 1]; } }
    }

    /// <summary>An image of a page.</summary>
    public class XImage
    {
        private readonly UglyToad.PdfPig.Content.IPdfImage image;

        internal XImage(UglyToad.PdfPig.Content.IPdfImage image) { this.image = image; }

        /// <summary>Width in pixels.</summary>
        public int Width { get { return image.WidthInSamples; } }

        /// <summary>Height in pixels.</summary>
        public int Height { get { return image.HeightInSamples; } }

        /// <summary>Writes the image in the format; throws when PdfPig cannot decode it (not PNG-convertible nor JPEG).</summary>
        public void Save(Stream stream, ImageFormat format)
        {
            using (Bitmap bitmap = Renderer.Decode(image))
            {
                if (bitmap == null)
                {
                    throw new NotSupportedException("The image cannot be decoded.");
                }
                bitmap.Save(stream, format);
            }
        }
    }

    /// <summary>The annotations of a page; 1-based.</summary>
    public class AnnotationCollection
    {
        private readonly List<Annotations.Annotation> list;

        internal AnnotationCollection(List<Annotations.Annotation> list) { this.list = list; }

        public int Count { get { return list.Count; } }

        public Annotations.Annotation this[int number] { get { return list[number - 1]; } }
    }

    /// <summary>Something drawn on a page: XIndent from the left, YIndent from the bottom, in points, unless aligned.</summary>
    public abstract class Stamp
    {
        public bool Background { get; set; }
        public double XIndent { get; set; }
        public double YIndent { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Opacity { get; set; } = 1;
        /// <summary>Degrees, counterclockwise, about the stamp's centre.</summary>
        public double RotateAngle { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public double RightMargin { get; set; }
        public double BottomMargin { get; set; }
        public double LeftMargin { get; set; }
        public double TopMargin { get; set; }

        /// <summary>The left, bottom corner in the page's space for a stamp of this size: { x, y }.</summary>
        internal double[] Place(Page page, double w, double h)
        {
            Rectangle box = page.Box;
            double x = HorizontalAlignment == HorizontalAlignment.Left ? LeftMargin
                : HorizontalAlignment == HorizontalAlignment.Center ? (box.Width - w) / 2
                : HorizontalAlignment == HorizontalAlignment.Right ? box.Width - RightMargin - w : XIndent;
            double y = VerticalAlignment == VerticalAlignment.Bottom ? BottomMargin
                : VerticalAlignment == VerticalAlignment.Center ? (box.Height - h) / 2
                : VerticalAlignment == VerticalAlignment.Top ? box.Height - TopMargin - h : YIndent;
            return new[] { box.LLX + x, box.LLY + y };
        }

        internal abstract void Write(PdfPageBuilder pb, Page page, PdfDocumentBuilder.AddedFont font);

        /// <summary>Draws the stamp on g, whose units are points with y going down from the page's top.</summary>
        internal abstract void Draw(Graphics g, Page page);
    }

    /// <summary>An image drawn on a page; the image is read when the stamp is made.</summary>
    public class ImageStamp : Stamp
    {
        private readonly byte[] data;

        public ImageStamp(Stream stream) { data = Streams.ReadAll(stream); }

        public ImageStamp(string path) { data = File.ReadAllBytes(path); }

        /// <summary>The image turned and faded as set, and where it goes: { x, y, width, height } in the page's space.</summary>
        private Bitmap Prepare(Page page, out double[] rect)
        {
            Bitmap bitmap = new Bitmap(new MemoryStream(data));
            double w = Width > 0 ? Width : bitmap.Width, h = Height > 0 ? Height : bitmap.Height;
            double[] at = Place(page, w, h);
            rect = new[] { at[0], at[1], w, h };
            if (Opacity >= 1 && RotateAngle % 360 == 0)
            {
                return bitmap;
            }
            // libgdiplus drops the alpha when it fades a 24-bit image (a JPEG): fade a 32-bit copy.
            Bitmap argb = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics g0 = Graphics.FromImage(argb))
            {
                g0.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
            }
            bitmap.Dispose();
            bitmap = argb;
            // Scale to the stamp's proportions, then turn on a transparent canvas with the opacity in the alpha channel.
            double k = Math.Max(bitmap.Width / w, bitmap.Height / h), a = RotateAngle * Math.PI / 180;
            double bw = Math.Abs(w * Math.Cos(a)) + Math.Abs(h * Math.Sin(a)), bh = Math.Abs(w * Math.Sin(a)) + Math.Abs(h * Math.Cos(a));
            Bitmap result = new Bitmap(Math.Max(1, (int)Math.Round(bw * k)), Math.Max(1, (int)Math.Round(bh * k)), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(new ColorMatrix { Matrix33 = (float)Math.Max(0, Opacity) });
                // The image's top left, top right and bottom left corners turned about the canvas centre (y goes down).
                Func<double, double, PointF> turn = (x, y) => new PointF((float)(result.Width / 2.0 + x * Math.Cos(a) + y * Math.Sin(a)), (float)(result.Height / 2.0 - x * Math.Sin(a) + y * Math.Cos(a)));
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bitmap, new[] { turn(-w * k / 2, -h * k / 2), turn(w * k / 2, -h * k / 2), turn(-w * k / 2, h * k / 2) },
                    new RectangleF(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel, attributes);
            }
            bitmap.Dispose();
            rect = new[] { at[0] + (w - bw) / 2, at[1] + (h - bh) / 2, bw, bh };
            return result;
        }

        internal override void Write(PdfPageBuilder pb, Page page, PdfDocumentBuilder.AddedFont font)
        {
            double[] r;
            using (Bitmap bitmap = Prepare(page, out r))
            {
                PdfRectangle place = new PdfRectangle(r[0], r[1], r[0] + r[2], r[1] + r[3]);
                if (Opacity >= 1 && RotateAngle % 360 == 0 && data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8)
                {
                    pb.AddJpeg(data, place);
                    return;
                }
                MemoryStream png = new MemoryStream();
                bitmap.Save(png, ImageFormat.Png);
                pb.AddPng(png.ToArray(), place);
            }
        }

        internal override void Draw(Graphics g, Page page)
        {
            double[] r;
            using (Bitmap bitmap = Prepare(page, out r))
            {
                g.DrawImage(bitmap, (float)(r[0] - page.Box.LLX), (float)(page.Box.URY - r[1] - r[3]), (float)r[2], (float)r[3]);
            }
        }
    }

    /// <summary>Text drawn on a page (Helvetica in the PDF; a character it cannot encode is written as '?').</summary>
    public class TextStamp : Stamp
    {
        public TextStamp(string value)
        {
            Value = value ?? "";
            TextState = new TextState();
        }

        public TextState TextState { get; private set; }

        internal string Value;

        internal double Size { get { return TextState.FontSize > 0 ? TextState.FontSize : 14; } }

        internal override void Write(PdfPageBuilder pb, Page page, PdfDocumentBuilder.AddedFont font)
        {
            string text = PdfText.Encodable(pb, font, Value);
            if (text.Trim().Length == 0)
            {
                return;
            }
            IReadOnlyList<UglyToad.PdfPig.Content.Letter> letters = pb.MeasureText(text, Size, new PdfPoint(0, 0), font);
            double tw = letters[letters.Count - 1].EndBaseLine.X;
            double w = Width > 0 ? Width : tw, h = Height > 0 ? Height : Size;
            double[] at = Place(page, w, h);
            double a = RotateAngle * Math.PI / 180, cx = at[0] + w / 2, cy = at[1] + h / 2;
            byte gray = (byte)Math.Round(255 * (1 - Math.Max(0, Math.Min(1, Opacity))));
            pb.SetTextAndFillColor(gray, gray, gray);
            pb.CurrentStream.Operations.Add(Push.Value);
            pb.CurrentStream.Operations.Add(new ModifyCurrentTransformationMatrix(new[] { Math.Cos(a), Math.Sin(a), -Math.Sin(a), Math.Cos(a), cx, cy }));
            pb.AddText(text, Size, new PdfPoint(-tw / 2, -Size * 0.3), font);
            pb.CurrentStream.Operations.Add(Pop.Value);
            pb.ResetColor();
        }

        internal override void Draw(Graphics g, Page page)
        {
            using (Font f = new Font(Renderer.Family, (float)Size, GraphicsUnit.Pixel))
            using (SolidBrush brush = new SolidBrush(Color.FromArgb((int)Math.Round(255 * Math.Max(0, Math.Min(1, Opacity))), Color.Black)))
            {
                SizeF size = g.MeasureString(Value, f, PointF.Empty, StringFormat.GenericTypographic);
                double w = Width > 0 ? Width : size.Width, h = Height > 0 ? Height : Size;
                double[] at = Place(page, w, h);
                GraphicsState state = g.Save();
                g.TranslateTransform((float)(at[0] + w / 2 - page.Box.LLX), (float)(page.Box.URY - at[1] - h / 2));
                g.RotateTransform((float)-RotateAngle);
                g.DrawString(Value, f, brush, -size.Width / 2, -size.Height / 2, StringFormat.GenericTypographic);
                g.Restore(state);
            }
        }
    }

    /// <summary>The text settings of a text stamp.</summary>
    public class TextState
    {
        public float FontSize { get; set; }
    }

    /// <summary>The plain page renderer shared by the devices: a white page with its images, letters and stamps.</summary>
    internal static class Renderer
    {
        private static FontFamily family;

        internal static FontFamily Family
        {
            get
            {
                if (family == null)
                {
                    try
                    {
                        family = new FontFamily("DejaVu Sans");
                    }
                    catch (ArgumentException)
                    {
                        family = FontFamily.GenericSansSerif;
                    }
                }
                return family;
            }
        }

        /// <summary>The image as a bitmap (PNG from PdfPig, or its JPEG bytes); null when neither works.</summary>
        internal static Bitmap Decode(UglyToad.PdfPig.Content.IPdfImage image)
        {
            byte[] bytes;
            if (!image.TryGetPng(out bytes))
            {
                bytes = image.RawMemory.ToArray();
                if (bytes.Length < 2 || bytes[0] != 0xFF || bytes[1] != 0xD8)
                {
                    return null;
                }
            }
            return new Bitmap(new MemoryStream(bytes));
        }

        internal static Bitmap Render(Page page, int dpi)
        {
            Rectangle box = page.Box;
            float k = dpi / 72f;
            Bitmap bitmap = new Bitmap(Math.Max(1, (int)Math.Round(box.Width * k)), Math.Max(1, (int)Math.Round(box.Height * k)), PixelFormat.Format24bppRgb);
            bitmap.SetResolution(dpi, dpi);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.ScaleTransform(k, k);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                foreach (Stamp stamp in page.Stamps.Where(s => s.Background))
                {
                    stamp.Draw(g, page);
                }
                PigPage pig = page.Pig;
                if (pig != null)
                {
                    foreach (UglyToad.PdfPig.Content.IPdfImage image in pig.GetImages())
                    {
                        try
                        {
                            using (Bitmap b = Decode(image))
                            {
                                PdfRectangle r = image.BoundingBox;
                                if (b != null)
                                {
                                    g.DrawImage(b, (float)(r.Left - box.LLX), (float)(box.URY - r.Top), (float)r.Width, (float)r.Height);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // An image that cannot be decoded is left out.
                        }
                    }
                    float ascent = Family.GetCellAscent(FontStyle.Regular) / (float)Family.GetEmHeight(FontStyle.Regular);
                    Dictionary<float, Font> fonts = new Dictionary<float, Font>();
                    foreach (UglyToad.PdfPig.Content.Letter letter in pig.Letters)
                    {
                        float size = (float)Math.Round(letter.PointSize > 0 ? letter.PointSize : letter.FontSize, 1);
                        if (size <= 0 || string.IsNullOrWhiteSpace(letter.Value) || letter.RenderingMode == TextRenderingMode.Neither)
                        {
                            continue;
                        }
                        Font font;
                        if (!fonts.TryGetValue(size, out font))
                        {
                            fonts[size] = font = new Font(Family, size, GraphicsUnit.Pixel);
                        }
                        // Drawn from its baseline start, turned along its baseline.
                        GraphicsState state = g.Save();
                        g.TranslateTransform((float)(letter.StartBaseLine.X - box.LLX), (float)(box.URY - letter.StartBaseLine.Y));
                        g.RotateTransform((float)(-Math.Atan2(letter.EndBaseLine.Y - letter.StartBaseLine.Y, letter.EndBaseLine.X - letter.StartBaseLine.X) * 180 / Math.PI));
                        g.DrawString(letter.Value, font, Brushes.Black, 0, -size * ascent, StringFormat.GenericTypographic);
                        g.Restore(state);
                    }
                    foreach (Font font in fonts.Values)
                    {
                        font.Dispose();
                    }
                }
                foreach (Stamp stamp in page.Stamps.Where(s => !s.Background))
                {
                    stamp.Draw(g, page);
                }
            }
            return bitmap;
        }

        /// <summary>Renders the page and writes it to a file (path) or stream in the format.</summary>
        internal static void Save(Page page, int dpi, ImageFormat format, int quality, string path, Stream stream)
        {
            using (Bitmap bitmap = Render(page, dpi))
            {
                if (stream != null)
                {
                    Streams.Restart(stream);
                }
                ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == format.Guid);
                EncoderParameters parameters = new EncoderParameters(format.Guid == ImageFormat.Jpeg.Guid ? 1 : 0);
                if (parameters.Param.Length > 0)
                {
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                }
                if (stream != null)
                {
                    bitmap.Save(stream, codec, parameters);
                }
                else
                {
                    bitmap.Save(path, codec, parameters);
                }
            }
        }
    }
}

namespace Aspose.Pdf.Text
{
    /// <summary>Collects a page's text (Page.Accept).</summary>
    public class TextAbsorber
    {
        public string Text { get; internal set; }
    }
}

namespace Aspose.Pdf.Annotations
{
    /// <summary>An annotation of a page.</summary>
    public class Annotation
    {
        internal Annotation() { }
    }

    /// <summary>A stamp annotation; Image stays null (appearance images are not extracted).</summary>
    public class StampAnnotation : Annotation
    {
        internal StampAnnotation() { }

        public Stream Image { get; private set; }
    }
}

namespace Aspose.Pdf.Facades
{
    /// <summary>Information about a PDF file.</summary>
    public class PdfFileInfo
    {
        /// <summary>Reads the file's encryption; a file that needs a password does not throw.</summary>
        public void BindPdf(string path)
        {
            try
            {
                using (PdfDocument document = PdfDocument.Open(path))
                {
                    IsEncrypted = document.IsEncrypted;
                }
            }
            catch (UglyToad.PdfPig.Exceptions.PdfDocumentEncryptedException)
            {
                IsEncrypted = true;
            }
        }

        public bool IsEncrypted { get; private set; }

        /// <summary>BindPdf keeps nothing open, so there is nothing to release.</summary>
        public void Close() { }
    }
}

namespace Aspose.Pdf.Devices
{
    /// <summary>Dots per inch of a device's images.</summary>
    public class Resolution
    {
        internal readonly int Dpi;

        public Resolution(int dpi) { Dpi = dpi; }
    }

    /// <summary>Base of the image devices: each writes a page as an image (the plain renderer) in its format.</summary>
    public abstract class PageDevice
    {
        internal int Dpi = 150;
        internal ImageFormat Format;
        internal int Quality = 100;

        internal PageDevice(Resolution resolution, ImageFormat format)
        {
            Dpi = resolution == null ? 150 : resolution.Dpi;
            Format = format;
        }

        public void Process(Page page, string path) { Renderer.Save(page, Dpi, Format, Quality, path, null); }

        public void Process(Page page, Stream stream) { Renderer.Save(page, Dpi, Format, Quality, null, stream); }
    }

    public class BmpDevice : PageDevice
    {
        public BmpDevice() : this(null) { }
        public BmpDevice(Resolution resolution) : base(resolution, ImageFormat.Bmp) { }
    }

    /// <summary>No EMF encoder here: writes PNG under the given name.</summary>
    public class EmfDevice : PageDevice
    {
        public EmfDevice() : this(null) { }
        public EmfDevice(Resolution resolution) : base(resolution, ImageFormat.Png) { }
    }

    public class GifDevice : PageDevice
    {
        public GifDevice() : this(null) { }
        public GifDevice(Resolution resolution) : base(resolution, ImageFormat.Gif) { }
    }

    public class JpegDevice : PageDevice
    {
        public JpegDevice(Resolution resolution, int quality) : base(resolution, ImageFormat.Jpeg) { Quality = quality; }
    }

    public class PngDevice : PageDevice
    {
        public PngDevice(Resolution resolution) : base(resolution, ImageFormat.Png) { }
    }

    public class TiffDevice : PageDevice
    {
        public TiffDevice() : this(null) { }
        public TiffDevice(Resolution resolution) : base(resolution, ImageFormat.Tiff) { }

        /// <summary>Writes the 1-based page fromPage as a TIFF; the callers give one page (fromPage == toPage).</summary>
        public void Process(Document document, int fromPage, int toPage, string path)
        {
            Process(document.Pages[fromPage], path);
        }
    }
}
