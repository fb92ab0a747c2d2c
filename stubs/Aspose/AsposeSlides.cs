// Stand-in for Aspose.Slides, written for PubOperate (not Aspose code). It reads .pptx files with
// DocumentFormat.OpenXml: slide count, slide size, shapes and their text. Saving as PDF writes a page
// of the slide size per slide with its shapes' text at their places (plain text, no rendering).
// Binary .ppt/.dps files are not readable here and make the constructor throw.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides.Export
{
    /// <summary>Output formats of Presentation.Save (PDF only here).</summary>
    public enum SaveFormat { Pdf }
}

namespace Aspose.Slides
{
    /// <summary>A .pptx presentation, read in full when it is opened.</summary>
    public class Presentation : IDisposable
    {
        private readonly SlideList slides = new SlideList();

        /// <summary>Opens a .pptx file; other files throw.</summary>
        public Presentation(string path)
        {
            using (PresentationDocument doc = PresentationDocument.Open(path, false))
            {
                PresentationPart part = doc.PresentationPart;
                P.SlideSize size = part.Presentation.SlideSize;
                SlideSize = new SlideSize(size == null ? new SizeF(720, 540) : new SizeF(size.Cx / 12700f, size.Cy / 12700f));
                foreach (P.SlideId id in part.Presentation.SlideIdList?.Elements<P.SlideId>() ?? Enumerable.Empty<P.SlideId>())
                {
                    slides.Add(ReadSlide((SlidePart)part.GetPartById(id.RelationshipId)));
                }
            }
        }

        /// <summary>The slides, 0-based.</summary>
        public ISlideCollection Slides => slides;

        /// <summary>The slide size.</summary>
        public SlideSize SlideSize { get; private set; }

        /// <summary>Writes all slides as a PDF into the stream from its start.</summary>
        public void Save(Stream stream, Export.SaveFormat format) => Save(stream, Enumerable.Range(1, slides.Count).ToArray(), format);

        /// <summary>Writes the given slides (1-based numbers) as a PDF into the stream from its start; the stream stays open.</summary>
        public void Save(Stream stream, int[] slideNumbers, Export.SaveFormat format)
        {
            IEnumerable<TextPage> pages = slideNumbers.Select(n => new TextPage
            {
                Width = SlideSize.Size.Width,
                Height = SlideSize.Size.Height,
                Lines = ((Slide)slides[n - 1]).OfType<AutoShape>().SelectMany(shape => shape.Lines).ToList()
            });
            Streams.Put(stream, PdfText.Write(pages));
        }

        /// <summary>Does nothing: the content was read when the file was opened.</summary>
        public void Dispose() { }

        /// <summary>The slide's shapes; each paragraph of an AutoShape becomes a line placed where the shape stands.</summary>
        private static Slide ReadSlide(SlidePart part)
        {
            Slide slide = new Slide();
            SlideLayoutPart layout = part.SlideLayoutPart;
            IEnumerable<P.Shape> layoutShapes = layout == null ? Enumerable.Empty<P.Shape>() : layout.SlideLayout.Descendants<P.Shape>();
            IEnumerable<P.Shape> masterShapes = layout == null || layout.SlideMasterPart == null ? Enumerable.Empty<P.Shape>() : layout.SlideMasterPart.SlideMaster.Descendants<P.Shape>();
            double nextY = 36;
            foreach (var element in part.Slide.CommonSlideData.ShapeTree.ChildElements)
            {
                P.Shape sp = element as P.Shape;
                if (sp == null)
                {
                    if (!(element is P.NonVisualGroupShapeProperties || element is P.GroupShapeProperties || element is P.ExtensionListWithModification))
                    {
                        slide.Add(new Shape());
                    }
                    continue;
                }
                A.Transform2D xfrm = sp.ShapeProperties?.Transform2D;
                if (xfrm?.Offset == null && Ph(sp) != null)
                {
                    xfrm = FindXfrm(layoutShapes, Ph(sp)) ?? FindXfrm(masterShapes, Ph(sp));
                }
                double x = xfrm?.Offset == null ? 36 : xfrm.Offset.X / 12700.0 + 7.2;
                double y = xfrm?.Offset == null ? nextY : xfrm.Offset.Y / 12700.0 + 3.6;
                AutoShape shape = new AutoShape();
                List<string> paragraphs = new List<string>();
                foreach (A.Paragraph p in sp.TextBody == null ? Enumerable.Empty<A.Paragraph>() : sp.TextBody.Elements<A.Paragraph>())
                {
                    string text = string.Concat(p.ChildElements.Select(c => c is A.Break ? "\n" : c is A.Run || c is A.Field ? c.InnerText : ""));
                    paragraphs.Add(text);
                    A.RunProperties rPr = p.Descendants<A.RunProperties>().FirstOrDefault(r => r.FontSize != null);
                    double fontSize = rPr == null ? 18 : rPr.FontSize.Value / 100.0;
                    foreach (string line in text.Split('\n'))
                    {
                        shape.Lines.Add(new TextLine { Text = line, X = x, Y = y, Size = fontSize });
                        y += fontSize * 1.2;
                    }
                }
                shape.TextFrame.Text = string.Join("\r", paragraphs);
                nextY = xfrm?.Offset == null || xfrm.Extents == null ? y : Math.Max(y, xfrm.Offset.Y / 12700.0 + xfrm.Extents.Cy / 12700.0);
                slide.Add(shape);
            }
            return slide;
        }

        /// <summary>The position of the placeholder matching ph (same idx, else same kind) among the shapes, or null.</summary>
        private static A.Transform2D FindXfrm(IEnumerable<P.Shape> shapes, P.PlaceholderShape ph)
        {
            List<P.Shape> placed = shapes.Where(s => s.ShapeProperties?.Transform2D?.Offset != null && Ph(s) != null).ToList();
            P.Shape match = placed.FirstOrDefault(s => ph.Index != null && Ph(s).Index != null && Ph(s).Index.Value == ph.Index.Value)
                ?? placed.FirstOrDefault(s => Kind(Ph(s)) == Kind(ph));
            return match == null ? null : match.ShapeProperties.Transform2D;
        }

        private static P.PlaceholderShape Ph(P.Shape s) => s.NonVisualShapeProperties?.ApplicationNonVisualDrawingProperties?.PlaceholderShape;

        private static string Kind(P.PlaceholderShape ph)
        {
            string type = ph.Type?.InnerText ?? "obj";
            return type == "ctrTitle" ? "title" : type == "subTitle" || type == "obj" ? "body" : type;
        }
    }

    /// <summary>The slide size.</summary>
    public class SlideSize
    {
        internal SlideSize(SizeF size) { Size = size; }

        /// <summary>Width and height in points.</summary>
        public SizeF Size { get; private set; }
    }

    /// <summary>The slides of a presentation, 0-based.</summary>
    public interface ISlideCollection
    {
        int Count { get; }
        ISlide this[int index] { get; }
    }

    /// <summary>A slide and its shapes in shape tree order.</summary>
    public interface ISlide { IShapeCollection Shapes { get; } }

    /// <summary>The shapes of a slide, 0-based.</summary>
    public interface IShapeCollection
    {
        int Count { get; }
        IShape this[int index] { get; }
    }

    /// <summary>A shape on a slide.</summary>
    public interface IShape { }

    /// <summary>A shape that is not an AutoShape (picture, table, group, connector).</summary>
    public class Shape : IShape { }

    /// <summary>A shape (p:sp) that can hold text.</summary>
    public class AutoShape : Shape
    {
        internal readonly List<TextLine> Lines = new List<TextLine>();

        /// <summary>The shape's text.</summary>
        public TextFrame TextFrame { get; } = new TextFrame();
    }

    /// <summary>A shape's text.</summary>
    public class TextFrame
    {
        /// <summary>The paragraphs joined with "\r"; a line break inside a paragraph is "\n".</summary>
        public string Text { get; internal set; } = "";
    }

    internal class Slide : List<IShape>, ISlide, IShapeCollection
    {
        public IShapeCollection Shapes => this;
    }

    internal class SlideList : List<ISlide>, ISlideCollection { }
}
