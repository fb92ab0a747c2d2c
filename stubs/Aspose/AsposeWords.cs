// Stand-in for Aspose.Words, written for this project (not Aspose code): see README.md.
// It keeps a .docx as an in-memory DocumentFormat.OpenXml package and reads, edits and saves it.
// Pagination is plain: a page ends at an explicit page break or at a section that starts on a new
// page. "Save as PDF" writes each page's paragraphs as lines of text; ".doc" is the same package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Aspose.Words.Rendering;
using Aspose.Words.Saving;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    /// <summary>Kinds of nodes that GetChildNodes lists.</summary>
    public enum NodeType { Paragraph }

    /// <summary>How AppendDocument imports formatting.</summary>
    public enum ImportFormatMode { KeepSourceFormatting }

    /// <summary>Formats a document can be saved in.</summary>
    public enum SaveFormat { Doc, Docx, Pdf, Jpeg, Png }

    /// <summary>A Word document (.docx, or the .doc this stand-in writes) held in memory.</summary>
    public class Document
    {
        private readonly WordprocessingDocument pkg;

        internal W.Body Body { get { return pkg.MainDocumentPart.Document.Body; } }

        /// <summary>A new document: one empty section of Letter size (612 x 792 pt).</summary>
        public Document()
        {
            pkg = WordprocessingDocument.Create(new MemoryStream(), WordprocessingDocumentType.Document);
            pkg.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(), NewSect()));
        }

        /// <summary>Opens the file at path.</summary>
        public Document(string path) : this(new MemoryStream(File.ReadAllBytes(path))) { }

        /// <summary>Opens the document in stream, read from its start.</summary>
        public Document(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            if (stream.CanSeek) stream.Position = 0;
            stream.CopyTo(ms);
            pkg = WordprocessingDocument.Open(ms, true);
            if (pkg.MainDocumentPart == null) throw new InvalidDataException("Not a Word .docx package.");
        }

        /// <summary>The number of pages.</summary>
        public int PageCount { get { return new WordLayout(Body).Pages.Count; } }

        /// <summary>The sections, as a snapshot.</summary>
        public NodeCollection ChildNodes { get { return new NodeCollection(Sections(Body)); } }

        /// <summary>All paragraphs of the body, in order.</summary>
        public NodeCollection GetChildNodes(NodeType type, bool isDeep)
        {
            return new NodeCollection(Paragraphs(Body).Select(p => new Paragraph(p)));
        }

        /// <summary>Removes all sections.</summary>
        public void RemoveAllChildren() { Body.RemoveAllChildren(); }

        /// <summary>The size of the page at the 0-based index.</summary>
        public PageInfo GetPageInfo(int pageIndex)
        {
            TextPage page = new WordLayout(Body).Pages[pageIndex];
            return new PageInfo((float)page.Width, (float)page.Height);
        }

        /// <summary>Appends src's sections; the first one starts on a new page.</summary>
        public void AppendDocument(Document src, ImportFormatMode importFormatMode)
        {
            List<OpenXmlElement> items = src.Body.ChildElements.Select(e => e.CloneNode(true)).ToList();
            if (items.Count == 0) return;
            if (!(items[items.Count - 1] is W.SectionProperties)) items.Add(NewSect());
            items.Select(SectOf).First(s => s != null).RemoveAllChildren<W.SectionType>();
            ImportRelationships(src, items);
            W.Body body = Body;
            W.SectionProperties last = body.LastChild as W.SectionProperties;
            if (last != null) last.Remove();
            else if (body.HasChildren && SectOf(body.LastChild) == null) last = NewSect();
            if (last != null)
            {
                W.Paragraph p = body.LastChild as W.Paragraph;
                if (p == null || SectOf(p) != null) p = body.AppendChild(new W.Paragraph());
                (p.ParagraphProperties ?? (p.ParagraphProperties = new W.ParagraphProperties())).SectionProperties = last;
            }
            foreach (OpenXmlElement e in items) body.AppendChild(e);
        }

        /// <summary>Saves to path, as PDF for ".pdf", else as the .docx package.</summary>
        public void Save(string path)
        {
            Save(path, path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? SaveFormat.Pdf : SaveFormat.Docx);
        }

        /// <summary>Saves to path in format (Doc and Docx both write the .docx package).</summary>
        public void Save(string path, SaveFormat format) { File.WriteAllBytes(path, Bytes(format)); }

        /// <summary>Writes the document into stream from its start.</summary>
        public void Save(Stream stream, SaveFormat format) { Streams.Put(stream, Bytes(format)); }

        /// <summary>Writes the document into stream from its start, as options say.</summary>
        public void Save(Stream stream, SaveOptions options)
        {
            ImageSaveOptions image = options as ImageSaveOptions;
            Streams.Put(stream, image != null ? Image(image) : Bytes(options.SaveFormat));
        }

        private byte[] Bytes(SaveFormat format)
        {
            if (format == SaveFormat.Pdf) return PdfText.Write(new WordLayout(Body).Pages);
            if (format != SaveFormat.Doc && format != SaveFormat.Docx) throw new NotSupportedException("Save as " + format);
            using (MemoryStream ms = new MemoryStream())
            {
                pkg.Clone(ms, false).Dispose();
                return ms.ToArray();
            }
        }

        /// <summary>A white page (PageSet's 0-based page index) at Resolution with its lines drawn.</summary>
        private byte[] Image(ImageSaveOptions options)
        {
            TextPage page = new WordLayout(Body).Pages[options.PageSet.Page];
            double k = options.Resolution / 72.0;
            using (Bitmap bmp = new Bitmap((int)(page.Width * k), (int)(page.Height * k)))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, (float)(11 * k), GraphicsUnit.Pixel))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                foreach (TextLine line in page.Lines) g.DrawString(line.Text, font, Brushes.Black, (float)(line.X * k), (float)(line.Y * k));
                bmp.Save(ms, options.SaveFormat == SaveFormat.Png ? ImageFormat.Png : ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>Copies the parts and hyperlinks that the imported elements refer to, and renumbers them.</summary>
        private void ImportRelationships(Document src, List<OpenXmlElement> items)
        {
            MainDocumentPart from = src.pkg.MainDocumentPart, to = pkg.MainDocumentPart;
            Dictionary<string, string> ids = new Dictionary<string, string>();
            foreach (OpenXmlElement e in items.SelectMany(i => i.Descendants().Prepend(i)))
            {
                foreach (OpenXmlAttribute a in e.GetAttributes().Where(a => a.NamespaceUri == RelNs))
                {
                    string id;
                    OpenXmlPart part;
                    HyperlinkRelationship link = from.HyperlinkRelationships.FirstOrDefault(h => h.Id == a.Value);
                    if (!ids.TryGetValue(a.Value, out id))
                    {
                        ids[a.Value] = id = from.TryGetPartById(a.Value, out part) ? to.GetIdOfPart(to.AddPart(part))
                            : link != null ? to.AddHyperlinkRelationship(link.Uri, link.IsExternal).Id : a.Value;
                    }
                    e.SetAttribute(new OpenXmlAttribute(a.Prefix, a.LocalName, a.NamespaceUri, id));
                }
            }
        }

        private const string RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        internal static W.SectionProperties NewSect()
        {
            return new W.SectionProperties(new W.PageSize { Width = 12240, Height = 15840 },
                new W.PageMargin { Top = 1440, Right = 1440, Bottom = 1440, Left = 1440, Header = 720, Footer = 720, Gutter = 0 });
        }

        /// <summary>The section properties that element ends a section with, or null.</summary>
        internal static W.SectionProperties SectOf(OpenXmlElement e)
        {
            W.Paragraph p = e as W.Paragraph;
            return e as W.SectionProperties ?? (p != null && p.ParagraphProperties != null ? p.ParagraphProperties.SectionProperties : null);
        }

        /// <summary>The body's sections: its children split after each section's properties.</summary>
        internal static List<Section> Sections(W.Body body)
        {
            List<Section> list = new List<Section>();
            List<OpenXmlElement> elements = new List<OpenXmlElement>();
            foreach (OpenXmlElement e in body.ChildElements)
            {
                elements.Add(e);
                if (SectOf(e) == null) continue;
                list.Add(new Section(elements, SectOf(e)));
                elements = new List<OpenXmlElement>();
            }
            if (elements.Count > 0) list.Add(new Section(elements, null));
            return list;
        }

        /// <summary>The body's paragraphs in order (a text box's fallback copy left out).</summary>
        internal static IEnumerable<W.Paragraph> Paragraphs(W.Body body)
        {
            return body.Descendants<W.Paragraph>().Where(p => !p.Ancestors<AlternateContentFallback>().Any());
        }

        /// <summary>The runs whose nearest paragraph is p.</summary>
        internal static IEnumerable<W.Run> OwnRuns(W.Paragraph p)
        {
            return p.Descendants<W.Run>().Where(r => r.Ancestors<W.Paragraph>().First() == p);
        }

        /// <summary>A run's text pieces: w:t texts, "\t" for a tab, "\f" for a page break.</summary>
        internal static IEnumerable<string> Texts(W.Run run)
        {
            foreach (OpenXmlElement c in run.ChildElements)
            {
                W.Break br = c as W.Break;
                if (c is W.Text) yield return c.InnerText;
                else if (c is W.TabChar) yield return "\t";
                else if (br != null && br.Type != null && br.Type.Value == W.BreakValues.Page) yield return "\f";
            }
        }

        /// <summary>The page width or height in points of a section (Letter if not given).</summary>
        internal static double PageSize(W.SectionProperties sect, bool height)
        {
            W.PageSize size = sect == null ? null : sect.GetFirstChild<W.PageSize>();
            UInt32Value twips = size == null ? null : height ? size.Height : size.Width;
            return (twips != null ? twips.Value : height ? 15840u : 12240u) / 20.0;
        }
    }

    /// <summary>The stand-in pagination: the pages with their text lines, and each paragraph's 1-based start page.</summary>
    internal class WordLayout
    {
        internal readonly List<TextPage> Pages = new List<TextPage>();
        internal readonly Dictionary<OpenXmlElement, int> Start = new Dictionary<OpenXmlElement, int>();

        internal WordLayout(W.Body body)
        {
            List<Section> sections = Document.Sections(body);
            if (sections.Count == 0) return;
            int s = 0;
            NewPage(sections[0].Sect);
            foreach (W.Paragraph p in Document.Paragraphs(body))
            {
                int at = Pages.Count, start = 0;
                bool broke = false;
                StringBuilder sb = new StringBuilder();
                foreach (string t in Document.OwnRuns(p).SelectMany(Document.Texts))
                {
                    if (t != "\f")
                    {
                        if (start == 0 && t.Length > 0) start = Pages.Count;
                        sb.Append(t);
                        continue;
                    }
                    if (sb.Length > 0) AddText(sb.ToString());
                    sb.Clear();
                    broke = true;
                    NewPage(sections[s].Sect);
                }
                if (sb.Length > 0 || !broke) AddText(sb.ToString());
                Start[p] = start == 0 ? at : start;
                if (p.Parent == body && Document.SectOf(p) != null && ++s < sections.Count && StartsPage(sections[s].Sect)) NewPage(sections[s].Sect);
            }
        }

        /// <summary>Whether a section starts on a new page: its w:type is absent or not continuous/nextColumn.</summary>
        private static bool StartsPage(W.SectionProperties sect)
        {
            W.SectionType type = sect == null ? null : sect.GetFirstChild<W.SectionType>();
            return type == null || type.Val == null || (type.Val.Value != W.SectionMarkValues.Continuous && type.Val.Value != W.SectionMarkValues.NextColumn);
        }

        private void NewPage(W.SectionProperties sect)
        {
            Pages.Add(new TextPage { Width = Document.PageSize(sect, false), Height = Document.PageSize(sect, true) });
        }

        /// <summary>Adds a paragraph's text as lines wrapped to the page width (72 pt margins, 11 pt, 14 pt leading).</summary>
        private void AddText(string text)
        {
            TextPage page = Pages[Pages.Count - 1];
            double max = Math.Max(page.Width - 144, 66);
            do
            {
                int n = 0;
                double w = 0;
                while (n < text.Length && (w += text[n] >= 0x2E80 ? 11 : 5.5) <= max) n++;
                int space = n < text.Length ? text.LastIndexOf(' ', n) : -1;
                if (space > 0) n = space + 1;
                page.Lines.Add(new TextLine { Text = text.Substring(0, n), X = 72, Y = 72 + 14 * page.Lines.Count });
                text = text.Substring(n);
            }
            while (text.Length > 0);
        }
    }

    /// <summary>A node of the document.</summary>
    public abstract class Node
    {
        internal readonly List<OpenXmlElement> Elements;

        internal Node(IEnumerable<OpenXmlElement> elements) { Elements = elements.ToList(); }

        /// <summary>Removes this node from the document.</summary>
        public void Remove()
        {
            foreach (OpenXmlElement e in Elements.Where(e => e.Parent != null)) e.Remove();
        }
    }

    /// <summary>A list of nodes.</summary>
    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes;

        internal NodeCollection(IEnumerable<Node> nodes) { this.nodes = nodes.ToList(); }

        /// <summary>The number of nodes.</summary>
        public int Count { get { return nodes.Count; } }

        /// <summary>The node at the 0-based index.</summary>
        public Node this[int index] { get { return nodes[index]; } }

        /// <summary>Enumerates the nodes.</summary>
        public IEnumerator<Node> GetEnumerator() { return nodes.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A section: body elements up to and including its section properties.</summary>
    public class Section : Node
    {
        internal readonly W.SectionProperties Sect;

        internal Section(List<OpenXmlElement> elements, W.SectionProperties sect) : base(elements) { Sect = sect; }
    }

    /// <summary>A paragraph.</summary>
    public class Paragraph : Node
    {
        internal Paragraph(W.Paragraph p) : base(new[] { p }) { }

        /// <summary>The paragraph's runs, with their text.</summary>
        public RunCollection Runs
        {
            get { return new RunCollection(Document.OwnRuns((W.Paragraph)Elements[0]).Select(r => new Run(string.Concat(Document.Texts(r))))); }
        }

        /// <summary>The paragraph's range.</summary>
        public Range Range { get { return new Range((W.Paragraph)Elements[0]); } }
    }

    /// <summary>A run of text.</summary>
    public class Run
    {
        internal Run(string text) { Text = text; }

        /// <summary>The run's text ("\t" for a tab, "\f" for a page break).</summary>
        public string Text { get; private set; }
    }

    /// <summary>A paragraph's runs.</summary>
    public class RunCollection
    {
        private readonly List<Run> runs;

        internal RunCollection(IEnumerable<Run> runs) { this.runs = runs.ToList(); }

        /// <summary>The number of runs.</summary>
        public int Count { get { return runs.Count; } }

        /// <summary>The run at the 0-based index.</summary>
        public Run this[int index] { get { return runs[index]; } }
    }

    /// <summary>The content of a paragraph.</summary>
    public class Range
    {
        private readonly W.Paragraph p;

        internal Range(W.Paragraph p) { this.p = p; }

        /// <summary>Replaces each field with its result's text: field codes and field characters go.</summary>
        public void UnlinkFields()
        {
            foreach (W.SimpleField f in p.Descendants<W.SimpleField>().Reverse().ToList())
            {
                foreach (OpenXmlElement c in f.ChildElements.ToList())
                {
                    c.Remove();
                    f.InsertBeforeSelf(c);
                }
                f.Remove();
            }
            List<bool> inCode = new List<bool>();
            foreach (W.Run r in Document.OwnRuns(p).ToList())
            {
                foreach (OpenXmlElement c in r.ChildElements.ToList())
                {
                    W.FieldChar fc = c as W.FieldChar;
                    W.FieldCharValues type = fc == null || fc.FieldCharType == null ? W.FieldCharValues.End : fc.FieldCharType.Value;
                    if (fc != null && type == W.FieldCharValues.Begin) inCode.Add(true);
                    else if (fc != null && inCode.Count > 0 && type == W.FieldCharValues.Separate) inCode[inCode.Count - 1] = false;
                    else if (fc != null && inCode.Count > 0) inCode.RemoveAt(inCode.Count - 1);
                    if (fc != null || (inCode.Contains(true) && !(c is W.RunProperties))) c.Remove();
                }
                if (r.ChildElements.All(c => c is W.RunProperties)) r.Remove();
            }
        }
    }

    /// <summary>Writes into a document at its end.</summary>
    public class DocumentBuilder
    {
        private readonly Document doc;

        /// <summary>A builder for doc.</summary>
        public DocumentBuilder(Document doc)
        {
            this.doc = doc;
            PageSetup = new PageSetup(doc);
        }

        /// <summary>The page setup of the last section.</summary>
        public PageSetup PageSetup { get; private set; }

        /// <summary>Appends text to the last paragraph; "\r\n", "\n" and "\r" start new paragraphs.</summary>
        public void Write(string text)
        {
            W.Body body = doc.Body;
            W.SectionProperties end = body.LastChild as W.SectionProperties;
            W.Paragraph p = (end == null ? body.LastChild : end.PreviousSibling()) as W.Paragraph;
            if (p == null) p = end == null ? body.AppendChild(new W.Paragraph()) : body.InsertBefore(new W.Paragraph(), end);
            string[] parts = text.Replace("\r\n", "\n").Split('\n', '\r');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0) p = p.InsertAfterSelf(new W.Paragraph());
                p.AppendChild(new W.Run(new W.Text(parts[i]) { Space = SpaceProcessingModeValues.Preserve }));
            }
        }
    }

    /// <summary>The page size of a document's last section, in points.</summary>
    public class PageSetup
    {
        private readonly Document doc;

        internal PageSetup(Document doc) { this.doc = doc; }

        /// <summary>The page width in points.</summary>
        public double PageWidth { get { return Document.PageSize(doc.Body.LastChild as W.SectionProperties, false); } set { Set(value, false); } }

        /// <summary>The page height in points.</summary>
        public double PageHeight { get { return Document.PageSize(doc.Body.LastChild as W.SectionProperties, true); } set { Set(value, true); } }

        private void Set(double points, bool height)
        {
            W.SectionProperties sect = doc.Body.LastChild as W.SectionProperties ?? doc.Body.AppendChild(Document.NewSect());
            W.PageSize size = sect.GetFirstChild<W.PageSize>();
            if (size == null) sect.AddChild(size = new W.PageSize { Width = 12240, Height = 15840 });
            if (height) size.Height = (uint)Math.Round(points * 20);
            else size.Width = (uint)Math.Round(points * 20);
        }
    }
}

namespace Aspose.Words.Layout
{
    /// <summary>Tells on which page a node starts.</summary>
    public class LayoutCollector
    {
        private readonly Document doc;
        private WordLayout layout;

        /// <summary>A collector for doc.</summary>
        public LayoutCollector(Document doc) { this.doc = doc; }

        /// <summary>The 1-based page on which node starts (0 if not known).</summary>
        public int GetStartPageIndex(Node node)
        {
            if (layout == null) layout = new WordLayout(doc.Body);
            int page;
            return layout.Start.TryGetValue(node.Elements[0], out page) ? page : 0;
        }
    }
}

namespace Aspose.Words.Rendering
{
    /// <summary>The size of a page.</summary>
    public class PageInfo
    {
        internal PageInfo(float width, float height)
        {
            WidthInPoints = width;
            HeightInPoints = height;
        }

        /// <summary>The page width in points.</summary>
        public float WidthInPoints { get; private set; }

        /// <summary>The page height in points.</summary>
        public float HeightInPoints { get; private set; }
    }
}

namespace Aspose.Words.Saving
{
    /// <summary>PDF standard to comply with.</summary>
    public enum PdfCompliance { Pdf17 }

    /// <summary>Which fonts to embed.</summary>
    public enum PdfFontEmbeddingMode { EmbedAll }

    /// <summary>How images are compressed.</summary>
    public enum PdfImageCompression { Jpeg }

    /// <summary>How text is compressed.</summary>
    public enum PdfTextCompression { None }

    /// <summary>Options for saving a document.</summary>
    public abstract class SaveOptions
    {
        /// <summary>The format to save in.</summary>
        public SaveFormat SaveFormat { get; set; }
    }

    /// <summary>Options for saving as PDF (the stand-in writes the pages' text whatever they say).</summary>
    public class PdfSaveOptions : SaveOptions
    {
        /// <summary>Options for PDF.</summary>
        public PdfSaveOptions() { SaveFormat = SaveFormat.Pdf; }

        /// <summary>JPEG quality of images.</summary>
        public int JpegQuality { get; set; }

        /// <summary>PDF standard.</summary>
        public PdfCompliance Compliance { get; set; }

        /// <summary>Whether to link notes.</summary>
        public bool CreateNoteHyperlinks { get; set; }

        /// <summary>Whether to write the structure tree.</summary>
        public bool ExportDocumentStructure { get; set; }

        /// <summary>Font embedding.</summary>
        public PdfFontEmbeddingMode FontEmbeddingMode { get; set; }

        /// <summary>Image compression.</summary>
        public PdfImageCompression ImageCompression { get; set; }

        /// <summary>Text compression.</summary>
        public PdfTextCompression TextCompression { get; set; }
    }

    /// <summary>Options for saving one page as an image.</summary>
    public class ImageSaveOptions : SaveOptions
    {
        /// <summary>Options for format (Jpeg or Png).</summary>
        public ImageSaveOptions(SaveFormat format) { SaveFormat = format; }

        /// <summary>Dots per inch.</summary>
        public float Resolution { get; set; } = 96;

        /// <summary>JPEG quality.</summary>
        public int JpegQuality { get; set; }

        /// <summary>The page to save.</summary>
        public PageSet PageSet { get; set; }
    }

    /// <summary>A page to save.</summary>
    public class PageSet
    {
        /// <summary>The page with the given 0-based index.</summary>
        public PageSet(int page) { Page = page; }

        internal int Page { get; private set; }
    }
}
