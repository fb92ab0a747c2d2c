// Stand-in for Aspose.Cells written for this project (not Aspose code). It keeps the workbook in
// NPOI (.xls and .xlsx, told by content): sheets, cells, values, styles, row heights, column
// widths, copies of sheets and ranges, pictures, save by extension or format, and a text export.
// PDF and image output are plain: the used cells' text in a grid, a page per visible sheet that has
// content.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using SD = System.Drawing;

namespace Aspose.Cells
{
    public enum SaveFormat { Auto, Xlsx, Excel97To2003, Pdf }
    public enum PasteType { All }
    public enum TextCrossType { CrossKeep }

    /// <summary>Base of the save options.</summary>
    public abstract class SaveOptions { }

    /// <summary>Text export of the active sheet.</summary>
    public class TxtSaveOptions : SaveOptions
    {
        public char Separator { get; set; } = ',';
    }

    /// <summary>PDF export: a page per visible sheet with content.</summary>
    public class PdfSaveOptions : SaveOptions
    {
        public bool OnePagePerSheet { get; set; }
        public bool AllColumnsInOnePagePerSheet { get; set; }
        public Rendering.PdfOptimizationType OptimizationType { get; set; }
        public TextCrossType TextCrossType { get; set; }
    }

    /// <summary>Options of Range.Copy.</summary>
    public class PasteOptions
    {
        public PasteType PasteType { get; set; }
        public bool SkipBlanks { get; set; }
        public bool OnlyVisibleCells { get; set; }
    }

    /// <summary>A workbook held by NPOI (HSSF for .xls, XSSF for .xlsx).</summary>
    public class Workbook : IDisposable
    {
        private IWorkbook book;

        /// <summary>A new .xlsx workbook with one empty sheet "Sheet1".</summary>
        public Workbook()
        {
            book = new XSSFWorkbook();
            book.CreateSheet("Sheet1");
        }

        public Workbook(string path)
        {
            using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Load(f);
            }
        }

        /// <summary>Reads the stream from its start, whatever its position.</summary>
        public Workbook(Stream stream) => Load(stream);

        private void Load(Stream stream) => book = WorkbookFactory.Create(new MemoryStream(Streams.ReadAll(stream)));

        public WorksheetCollection Worksheets => new WorksheetCollection(book);

        /// <summary>Saves in the format of the path's extension.</summary>
        public void Save(string path) => Save(path, SaveFormat.Auto);

        public void Save(string path, SaveFormat format)
        {
            using (FileStream f = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                Save(f, format);
            }
        }

        /// <summary>Auto takes the format from a FileStream's name (.xls, else .xlsx), and .xlsx for other streams.</summary>
        public void Save(Stream stream, SaveFormat format)
        {
            if (format == SaveFormat.Auto)
            {
                FileStream f = stream as FileStream;
                format = f != null && Path.GetExtension(f.Name).ToLowerInvariant() == ".xls" ? SaveFormat.Excel97To2003 : SaveFormat.Xlsx;
            }
            if (format == SaveFormat.Pdf)
            {
                Streams.Put(stream, Pdf());
                return;
            }
            IWorkbook b = book;
            if (format == SaveFormat.Excel97To2003 != (book is HSSFWorkbook))
            {
                // The other kind: a new workbook with copies of the sheets.
                b = format == SaveFormat.Excel97To2003 ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
                for (int i = 0; i < book.NumberOfSheets; i++)
                {
                    Xl.CopySheet(book.GetSheetAt(i), b.CreateSheet(book.GetSheetName(i)));
                    b.SetSheetHidden(i, book.IsSheetHidden(i) ? SheetState.Hidden : SheetState.Visible);
                }
                if (b.NumberOfSheets > 0)
                {
                    b.SetActiveSheet(book.ActiveSheetIndex);
                }
            }
            using (MemoryStream ms = new MemoryStream())
            {
                b.Write(ms, true);
                Streams.Put(stream, ms.ToArray());
            }
        }

        /// <summary>TxtSaveOptions: the active sheet as UTF-8 text (no BOM); PdfSaveOptions: the PDF.</summary>
        public void Save(Stream stream, SaveOptions options)
        {
            TxtSaveOptions txt = options as TxtSaveOptions;
            if (txt == null)
            {
                Streams.Put(stream, Pdf());
                return;
            }
            ISheet s = book.GetSheetAt(book.ActiveSheetIndex);
            StringBuilder sb = new StringBuilder();
            for (int r = 0; r <= Xl.Bounds(s)[2]; r++)
            {
                IRow row = s.GetRow(r);
                for (int c = 0; row != null && c < row.LastCellNum; c++)
                {
                    string t = Xl.Text(row.GetCell(c));
                    if (t.IndexOfAny(new[] { txt.Separator, '"', '\r', '\n' }) >= 0)
                    {
                        t = "\"" + t.Replace("\"", "\"\"") + "\"";
                    }
                    sb.Append(c > 0 ? txt.Separator.ToString() : "").Append(t);
                }
                sb.Append("\r\n");
            }
            Streams.Put(stream, new UTF8Encoding(false).GetBytes(sb.ToString()));
        }

        private byte[] Pdf()
        {
            List<TextPage> pages = new List<TextPage>();
            for (int i = 0; i < book.NumberOfSheets; i++)
            {
                List<double> xs, ys;
                TextPage p = book.IsSheetHidden(i) ? null : Xl.Layout(book.GetSheetAt(i), out xs, out ys);
                if (p != null)
                {
                    p.Width = Math.Max(595, p.Width);
                    p.Height = Math.Max(842, p.Height);
                    pages.Add(p);
                }
            }
            return PdfText.Write(pages);
        }

        /// <summary>Closes the NPOI workbook; sheets copied out before are not affected.</summary>
        public void Dispose() => book.Close();
    }

    /// <summary>The sheets of a workbook.</summary>
    public class WorksheetCollection
    {
        private readonly IWorkbook book;

        internal WorksheetCollection(IWorkbook book) => this.book = book;

        public int Count => book.NumberOfSheets;

        public Worksheet this[int index] => new Worksheet(book.GetSheetAt(index));

        /// <summary>The sheet of that name, or null.</summary>
        public Worksheet this[string name] => book.GetSheet(name) == null ? null : new Worksheet(book.GetSheet(name));

        public int ActiveSheetIndex
        {
            get => book.ActiveSheetIndex;
            set => book.SetActiveSheet(value);
        }

        /// <summary>Adds a sheet named "SheetN" (the first free N); returns its index.</summary>
        public int Add()
        {
            int n = book.NumberOfSheets + 1;
            while (book.GetSheet("Sheet" + n) != null)
            {
                n++;
            }
            book.CreateSheet("Sheet" + n);
            return book.NumberOfSheets - 1;
        }

        public Worksheet Add(string name) => new Worksheet(book.CreateSheet(name));

        /// <summary>Removes all sheets.</summary>
        public void Clear()
        {
            while (book.NumberOfSheets > 0)
            {
                book.RemoveSheetAt(0);
            }
        }
    }

    /// <summary>A sheet.</summary>
    public class Worksheet
    {
        internal readonly ISheet Sheet;

        internal Worksheet(ISheet sheet) => Sheet = sheet;

        private int Index => Sheet.Workbook.GetSheetIndex(Sheet);

        public string Name
        {
            get => Sheet.SheetName;
            set => Sheet.Workbook.SetSheetName(Index, value);
        }

        /// <summary>False when the sheet is hidden.</summary>
        public bool IsVisible
        {
            get => !Sheet.Workbook.IsSheetHidden(Index) && !Sheet.Workbook.IsSheetVeryHidden(Index);
            set => Sheet.Workbook.SetSheetHidden(Index, value ? SheetState.Visible : SheetState.Hidden);
        }

        public Cells Cells => new Cells(Sheet);

        public Drawing.PictureCollection Pictures => new Drawing.PictureCollection(Sheet);

        /// <summary>Copies values, styles, row heights, column widths, merged cells and pictures of source (any workbook, either kind).</summary>
        public void Copy(Worksheet source)
        {
            if (source.Sheet != Sheet)
            {
                Xl.CopySheet(source.Sheet, Sheet);
            }
        }
    }

    /// <summary>The cells of a sheet.</summary>
    public class Cells
    {
        private readonly ISheet sheet;

        internal Cells(ISheet sheet) => this.sheet = sheet;

        /// <summary>The cell, created when missing.</summary>
        public Cell this[int row, int column] => new Cell(Xl.Cell(sheet, row, column));

        /// <summary>The last used row (0-based), -1 when empty.</summary>
        public int MaxRow => Xl.Bounds(sheet)[2];

        /// <summary>The last used column (0-based), -1 when empty.</summary>
        public int MaxColumn => Xl.Bounds(sheet)[3];

        public RowCollection Rows => new RowCollection(sheet);

        /// <summary>The used area; a 1x1 range at A1 when the sheet is empty.</summary>
        public Range MaxDisplayRange
        {
            get
            {
                int[] b = Xl.Bounds(sheet);
                return b[2] < 0 ? new Range(sheet, 0, 0, 1, 1) : new Range(sheet, b[0], b[1], b[2] - b[0] + 1, b[3] - b[1] + 1);
            }
        }

        public Range CreateRange(int firstRow, int firstColumn, int rowCount, int columnCount) => new Range(sheet, firstRow, firstColumn, rowCount, columnCount);

        /// <summary>Sets the row's height; pictures keep their size in pixels.</summary>
        public void SetRowHeightPixel(int row, int pixels) => Xl.KeepPictures(sheet, () => Xl.Row(sheet, row).HeightInPoints = pixels * 0.75f);

        /// <summary>Sets the column's width; pictures keep their size in pixels.</summary>
        public void SetColumnWidthPixel(int column, int pixels) => Xl.KeepPictures(sheet, () => sheet.SetColumnWidth(column, pixels / Xl.CharPx * 256));
    }

    /// <summary>The rows of a sheet.</summary>
    public class RowCollection
    {
        private readonly ISheet sheet;

        internal RowCollection(ISheet sheet) => this.sheet = sheet;

        /// <summary>The row, created when missing.</summary>
        public Row this[int row] => new Row(Xl.Row(sheet, row));
    }

    /// <summary>A row.</summary>
    public class Row
    {
        private readonly IRow row;

        internal Row(IRow row) => this.row = row;

        /// <summary>Height in points.</summary>
        public double Height
        {
            get => row.HeightInPoints;
            set => row.HeightInPoints = (float)value;
        }
    }

    /// <summary>A cell.</summary>
    public class Cell
    {
        private readonly ICell cell;

        internal Cell(ICell cell) => this.cell = cell;

        public void PutValue(string value) => cell.SetCellValue(value);

        public Style GetStyle() => new Style(cell.CellStyle);

        public void SetStyle(Style style) => cell.CellStyle = style.CellStyle;
    }

    /// <summary>A cell's style (wraps the NPOI cell style).</summary>
    public class Style
    {
        internal readonly ICellStyle CellStyle;

        internal Style(ICellStyle style) => CellStyle = style;
    }

    /// <summary>A rectangle of cells.</summary>
    public class Range
    {
        private readonly ISheet sheet;

        internal Range(ISheet sheet, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            this.sheet = sheet;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int FirstRow { get; }
        public int FirstColumn { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }

        /// <summary>Width in characters: get of the first column, set of all.</summary>
        public double ColumnWidth
        {
            get => sheet.GetColumnWidth(FirstColumn) / 256;
            set
            {
                for (int c = FirstColumn; c < FirstColumn + ColumnCount; c++)
                {
                    sheet.SetColumnWidth(c, value * 256);
                }
            }
        }

        /// <summary>Height in points: get of the first row, set of all.</summary>
        public double RowHeight
        {
            get => Xl.RowPx(sheet, FirstRow) * 0.75;
            set
            {
                for (int r = FirstRow; r < FirstRow + RowCount; r++)
                {
                    Xl.Row(sheet, r).HeightInPoints = (float)value;
                }
            }
        }

        /// <summary>Copies source's values, styles, row heights, column widths and merged cells here.</summary>
        public void Copy(Range source, PasteOptions options) => Xl.CopyCells(source.sheet, source.FirstRow, source.FirstColumn,
            source.RowCount, source.ColumnCount, sheet, FirstRow, FirstColumn, options.SkipBlanks);
    }

    /// <summary>NPOI helpers shared by the classes above.</summary>
    internal static class Xl
    {
        /// <summary>Pixels per character of column width.</summary>
        internal const double CharPx = 7;

        private static readonly DataFormatter Formatter = new DataFormatter();

        // The used area {firstRow, firstColumn, lastRow, lastColumn} per sheet, kept up to date as the
        // stand-in adds cells, so that loops up to MaxRow and MaxColumn do not rescan the sheet.
        private static readonly ConditionalWeakTable<ISheet, int[]> Used = new ConditionalWeakTable<ISheet, int[]>();

        // Style copies per target workbook and source workbook, so repeated copies reuse them.
        private static readonly ConditionalWeakTable<IWorkbook, ConditionalWeakTable<IWorkbook, Dictionary<short, ICellStyle>>> Styles =
            new ConditionalWeakTable<IWorkbook, ConditionalWeakTable<IWorkbook, Dictionary<short, ICellStyle>>>();

        internal static IRow Row(ISheet s, int r) => s.GetRow(r) ?? s.CreateRow(r);

        /// <summary>The cell, created when missing (the used area then grows to hold it).</summary>
        internal static ICell Cell(ISheet s, int r, int c)
        {
            IRow row = Row(s, r);
            ICell cell = row.GetCell(c);
            int[] b;
            if (cell == null && Used.TryGetValue(s, out b))
            {
                bool empty = b[2] < 0;
                b[0] = empty ? r : Math.Min(b[0], r);
                b[1] = empty ? c : Math.Min(b[1], c);
                b[2] = Math.Max(b[2], r);
                b[3] = Math.Max(b[3], c);
            }
            return cell ?? row.CreateCell(c);
        }

        internal static double ColPx(ISheet s, int c) => s.GetColumnWidth(c) / 256 * CharPx;

        internal static double RowPx(ISheet s, int r) => (s.GetRow(r) == null ? s.DefaultRowHeightInPoints : s.GetRow(r).HeightInPoints) / 0.75;

        /// <summary>{firstRow, firstColumn, lastRow, lastColumn} of the cells that exist; all -1 when none.</summary>
        internal static int[] Bounds(ISheet s) => Used.GetValue(s, Scan);

        private static int[] Scan(ISheet s)
        {
            int[] b = { int.MaxValue, int.MaxValue, -1, -1 };
            foreach (IRow row in s)
            {
                if (row.LastCellNum > 0 && row.FirstCellNum >= 0)
                {
                    b[0] = Math.Min(b[0], row.RowNum);
                    b[1] = Math.Min(b[1], row.FirstCellNum);
                    b[2] = Math.Max(b[2], row.RowNum);
                    b[3] = Math.Max(b[3], row.LastCellNum - 1);
                }
            }
            return b[2] < 0 ? new[] { -1, -1, -1, -1 } : b;
        }

        /// <summary>The displayed text of a cell (a formula's cached value).</summary>
        internal static string Text(ICell c)
        {
            switch (c == null ? CellType.Blank : c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType)
            {
                case CellType.Numeric:
                    return Formatter.FormatRawCellContents(c.NumericCellValue, c.CellStyle.DataFormat, c.CellStyle.GetDataFormatString());
                case CellType.String:
                    return c.StringCellValue;
                case CellType.Boolean:
                    return c.BooleanCellValue ? "TRUE" : "FALSE";
                case CellType.Error:
                    return FormulaError.ForInt(c.ErrorCellValue).String;
                default:
                    return "";
            }
        }

        /// <summary>The style in workbook "to" that matches s of workbook "from" (made once).</summary>
        private static ICellStyle Style(ICellStyle s, IWorkbook from, IWorkbook to)
        {
            if (from == to)
            {
                return s;
            }
            Dictionary<short, ICellStyle> map = Styles.GetOrCreateValue(to).GetOrCreateValue(from);
            ICellStyle t;
            if (map.TryGetValue(s.Index, out t))
            {
                return t;
            }
            t = map[s.Index] = to.CreateCellStyle();
            if (from.GetType() == to.GetType())
            {
                t.CloneStyleFrom(s);
                return t;
            }
            // Across .xls and .xlsx only the plain parts: colours are left out.
            t.Alignment = s.Alignment;
            t.VerticalAlignment = s.VerticalAlignment;
            t.WrapText = s.WrapText;
            t.BorderLeft = s.BorderLeft;
            t.BorderRight = s.BorderRight;
            t.BorderTop = s.BorderTop;
            t.BorderBottom = s.BorderBottom;
            t.DataFormat = to.CreateDataFormat().GetFormat(s.GetDataFormatString());
            IFont f = s.GetFont(from), nf = to.CreateFont();
            nf.FontName = f.FontName;
            nf.FontHeightInPoints = f.FontHeightInPoints;
            nf.IsBold = f.IsBold;
            nf.IsItalic = f.IsItalic;
            nf.Underline = f.Underline;
            t.SetFont(nf);
            return t;
        }

        /// <summary>Copies a block of cells (values, formulas' cached values, styles) with its row heights, column widths and merged cells.</summary>
        internal static void CopyCells(ISheet src, int r0, int c0, int rows, int cols, ISheet dst, int dr, int dc, bool skipBlanks)
        {
            for (int c = c0; c < c0 + cols; c++)
            {
                dst.SetColumnWidth(c - c0 + dc, src.GetColumnWidth(c));
            }
            for (int r = r0; r < r0 + rows; r++)
            {
                IRow sr = src.GetRow(r);
                if (sr == null)
                {
                    continue;
                }
                IRow row = Row(dst, r - r0 + dr);
                row.Height = sr.Height;
                for (int c = c0; c < c0 + cols; c++)
                {
                    ICell s = sr.GetCell(c);
                    if (s == null || skipBlanks && s.CellType == CellType.Blank)
                    {
                        continue;
                    }
                    ICell d = row.GetCell(c - c0 + dc) ?? row.CreateCell(c - c0 + dc);
                    CellType t = s.CellType == CellType.Formula ? s.CachedFormulaResultType : s.CellType;
                    if (t == CellType.Numeric)
                    {
                        d.SetCellValue(s.NumericCellValue);
                    }
                    else if (t == CellType.String)
                    {
                        d.SetCellValue(s.StringCellValue);
                    }
                    else if (t == CellType.Boolean)
                    {
                        d.SetCellValue(s.BooleanCellValue);
                    }
                    else if (t == CellType.Error)
                    {
                        d.SetCellErrorValue(s.ErrorCellValue);
                    }
                    d.CellStyle = Style(s.CellStyle, src.Workbook, dst.Workbook);
                }
            }
            Used.Remove(dst);
            foreach (CellRangeAddress a in src.MergedRegions)
            {
                if (a.FirstRow >= r0 && a.LastRow < r0 + rows && a.FirstColumn >= c0 && a.LastColumn < c0 + cols)
                {
                    dst.AddMergedRegionUnsafe(new CellRangeAddress(a.FirstRow - r0 + dr, a.LastRow - r0 + dr, a.FirstColumn - c0 + dc, a.LastColumn - c0 + dc));
                }
            }
        }

        /// <summary>Copies a whole sheet (into another workbook, of either kind), its pictures too.</summary>
        internal static void CopySheet(ISheet src, ISheet dst)
        {
            List<IPicture> pics = Pictures(src);
            int cols = pics.Select(p => p.ClientAnchor.Col2).Concat(new[] { Bounds(src)[3] }).Max() + 1;
            dst.DefaultColumnWidth = src.DefaultColumnWidth;
            dst.DefaultRowHeight = src.DefaultRowHeight;
            CopyCells(src, 0, 0, src.LastRowNum + 1, cols, dst, 0, 0, false);
            IDrawing drawing = pics.Count > 0 ? dst.DrawingPatriarch ?? dst.CreateDrawingPatriarch() : null;
            foreach (IPicture p in pics)
            {
                double[] box = Box(src, p.ClientAnchor);
                drawing.CreatePicture(Place(dst, drawing, p.ClientAnchor.Row1, p.ClientAnchor.Col1, box[0], box[1], box[2], box[3]),
                    AddPicture(dst.Workbook, p.PictureData.Data, p.PictureData.PictureType));
            }
        }

        /// <summary>The sheet's pictures.</summary>
        internal static List<IPicture> Pictures(ISheet s)
        {
            IDrawing d = s.DrawingPatriarch;
            IEnumerable shapes = d is XSSFDrawing ? ((XSSFDrawing)d).GetShapes() : d as IEnumerable;
            return shapes == null ? new List<IPicture>() : shapes.OfType<IPicture>().ToList();
        }

        /// <summary>Adds picture data to the workbook; a kind that .xls can't hold is stored as PNG.</summary>
        internal static int AddPicture(IWorkbook b, byte[] data, PictureType type)
        {
            if (type != PictureType.PNG && type != PictureType.JPEG && type != PictureType.EMF && type != PictureType.WMF && type != PictureType.DIB)
            {
                using (SD.Image img = SD.Image.FromStream(new MemoryStream(data)))
                using (MemoryStream ms = new MemoryStream())
                {
                    img.Save(ms, SD.Imaging.ImageFormat.Png);
                    data = ms.ToArray();
                    type = PictureType.PNG;
                }
            }
            return b.AddPicture(data, type);
        }

        /// <summary>An anchor's offset in its first cell and its size, in pixels: {x, y, width, height}.</summary>
        internal static double[] Box(ISheet s, IClientAnchor a)
        {
            double x = Off(s, true, a.Col1, a.Dx1), y = Off(s, false, a.Row1, a.Dy1);
            double w = Off(s, true, a.Col2, a.Dx2) - x, h = Off(s, false, a.Row2, a.Dy2) - y;
            for (int c = a.Col1; c < a.Col2; c++)
            {
                w += ColPx(s, c);
            }
            for (int r = a.Row1; r < a.Row2; r++)
            {
                h += RowPx(s, r);
            }
            return new[] { x, y, w, h };
        }

        /// <summary>An anchor at (row, col) plus (x, y) pixels, w by h pixels large.</summary>
        internal static IClientAnchor Place(ISheet s, IDrawing d, int row, int col, double x, double y, double w, double h)
        {
            double dx1, dy1, dx2, dy2;
            int c1 = Walk(i => ColPx(s, i), col, x, out dx1), r1 = Walk(i => RowPx(s, i), row, y, out dy1);
            int c2 = Walk(i => ColPx(s, i), c1, dx1 + w, out dx2), r2 = Walk(i => RowPx(s, i), r1, dy1 + h, out dy2);
            return d.CreateAnchor(Unit(s, true, c1, dx1), Unit(s, false, r1, dy1), Unit(s, true, c2, dx2), Unit(s, false, r2, dy2), c1, r1, c2, r2);
        }

        /// <summary>Makes a change to row heights or column widths, then re-anchors the pictures to keep their size.</summary>
        internal static void KeepPictures(ISheet s, Action change)
        {
            List<IPicture> pics = Pictures(s);
            List<double[]> boxes = pics.Select(p => Box(s, p.ClientAnchor)).ToList();
            change();
            for (int i = 0; i < pics.Count; i++)
            {
                IClientAnchor a = pics[i].ClientAnchor, n = Place(s, s.DrawingPatriarch, a.Row1, a.Col1, boxes[i][0], boxes[i][1], boxes[i][2], boxes[i][3]);
                a.Col1 = n.Col1;
                a.Row1 = n.Row1;
                a.Dx1 = n.Dx1;
                a.Dy1 = n.Dy1;
                a.Col2 = n.Col2;
                a.Row2 = n.Row2;
                a.Dx2 = n.Dx2;
                a.Dy2 = n.Dy2;
            }
        }

        // Steps from cell i over px pixels; returns the cell reached and the offset in it.
        private static int Walk(Func<int, double> size, int i, double px, out double off)
        {
            while (px >= size(i) && i < 16383)
            {
                px -= size(i++);
            }
            off = px;
            return i;
        }

        // Anchor offsets: EMU in .xlsx; 1/1024 of the column width or 1/256 of the row height in .xls.
        private static double Off(ISheet s, bool col, int i, int d) =>
            s is XSSFSheet ? d / 9525.0 : d / (col ? 1024.0 : 256.0) * (col ? ColPx(s, i) : RowPx(s, i));

        private static int Unit(ISheet s, bool col, int i, double px)
        {
            if (s is XSSFSheet)
            {
                return (int)Math.Round(px * 9525);
            }
            double size = col ? ColPx(s, i) : RowPx(s, i);
            return size <= 0 ? 0 : (int)Math.Min(col ? 1023 : 255, Math.Round(px / size * (col ? 1024 : 256)));
        }

        /// <summary>
        /// The used cells' text on a page (points, 36pt margins; X and Y at each cell's column and
        /// row), with the grid's column and row lines in xs and ys; null when no cell has text.
        /// </summary>
        internal static TextPage Layout(ISheet s, out List<double> xs, out List<double> ys)
        {
            const double margin = 36;
            xs = new List<double> { margin };
            ys = new List<double> { margin };
            int[] b = Bounds(s);
            if (b[2] < 0)
            {
                return null;
            }
            for (int c = b[1]; c <= b[3]; c++)
            {
                // A column is widened to its longest line (about 6.6pt a character), so texts never run into each other.
                double width = ColPx(s, c) * 0.75;
                for (int r = b[0]; r <= b[2]; r++)
                {
                    foreach (string line in Text(s.GetRow(r) == null ? null : s.GetRow(r).GetCell(c)).Split('\n'))
                    {
                        width = Math.Max(width, line.Length * 6.6 + 4);
                    }
                }
                xs.Add(xs[xs.Count - 1] + width);
            }
            for (int r = b[0]; r <= b[2]; r++)
            {
                ys.Add(ys[ys.Count - 1] + RowPx(s, r) * 0.75);
            }
            TextPage page = new TextPage { Width = xs[xs.Count - 1] + margin, Height = ys[ys.Count - 1] + margin };
            for (int r = b[0]; r <= b[2]; r++)
            {
                IRow row = s.GetRow(r);
                for (int c = b[1]; row != null && c <= b[3]; c++)
                {
                    ICell cell = row.GetCell(c);
                    string text = Text(cell);
                    if (text.Trim().Length == 0)
                    {
                        continue;
                    }
                    double size = cell.CellStyle.GetFont(s.Workbook).FontHeightInPoints;
                    size = size > 0 ? size : 11;
                    string[] lines = text.Replace("\r", "").Split('\n');
                    for (int k = 0; k < lines.Length; k++)
                    {
                        page.Lines.Add(new TextLine { Text = lines[k], X = xs[c - b[1]] + 2, Y = ys[r - b[0]] + 1 + k * size * 1.2, Size = size });
                    }
                }
            }
            return page.Lines.Count > 0 ? page : null;
        }
    }
}

namespace Aspose.Cells.Drawing
{
    public enum ImageType { Bmp, Emf, Gif, Jpeg, Png, Tiff, Wmf }

    /// <summary>The pictures of a sheet.</summary>
    public class PictureCollection
    {
        private readonly ISheet sheet;

        internal PictureCollection(ISheet sheet) => this.sheet = sheet;

        public int Count => Xl.Pictures(sheet).Count;

        /// <summary>The picture with its current size in pixels.</summary>
        public Picture this[int index]
        {
            get
            {
                double[] box = Xl.Box(sheet, Xl.Pictures(sheet)[index].ClientAnchor);
                return new Picture { Width = (int)Math.Round(box[2]), Height = (int)Math.Round(box[3]) };
            }
        }

        /// <summary>Adds the image (read from the stream's start) at that cell, scaled by the percentages; returns its index.</summary>
        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScalePercent, int heightScalePercent)
        {
            byte[] data = Streams.ReadAll(stream);
            int w, h;
            PictureType type;
            using (SD.Image img = SD.Image.FromStream(new MemoryStream(data)))
            {
                w = img.Width;
                h = img.Height;
                SD.Imaging.ImageFormat f = img.RawFormat;
                type = f.Equals(SD.Imaging.ImageFormat.Png) ? PictureType.PNG : f.Equals(SD.Imaging.ImageFormat.Jpeg) ? PictureType.JPEG
                    : f.Equals(SD.Imaging.ImageFormat.Emf) ? PictureType.EMF : f.Equals(SD.Imaging.ImageFormat.Wmf) ? PictureType.WMF : PictureType.None;
            }
            IDrawing d = sheet.DrawingPatriarch ?? sheet.CreateDrawingPatriarch();
            d.CreatePicture(Xl.Place(sheet, d, upperLeftRow, upperLeftColumn, 0, 0, w * widthScalePercent / 100.0, h * heightScalePercent / 100.0),
                Xl.AddPicture(sheet.Workbook, data, type));
            return Count - 1;
        }
    }

    /// <summary>A picture's size in pixels.</summary>
    public class Picture
    {
        internal Picture() { }

        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }
}

namespace Aspose.Cells.Rendering
{
    public enum PdfOptimizationType { Standard }

    /// <summary>Options of SheetRender.</summary>
    public class ImageOrPrintOptions
    {
        public Drawing.ImageType ImageType { get; set; }
        public bool AllColumnsInOnePagePerSheet { get; set; }
        public bool CheckWorkbookDefaultFont { get; set; }
        public bool OnlyArea { get; set; }
        public bool OutputBlankPageWhenNothingToPrint { get; set; }
        public bool Transparent { get; set; }
        public int Quality { get; set; }
        public int HorizontalResolution { get; set; } = 96;
        public int VerticalResolution { get; set; } = 96;
    }

    /// <summary>Draws a sheet as one image: the same grid of cell text as the PDF.</summary>
    public class SheetRender
    {
        private readonly ISheet sheet;
        private readonly ImageOrPrintOptions options;

        public SheetRender(Worksheet worksheet, ImageOrPrintOptions options)
        {
            sheet = worksheet.Sheet;
            this.options = options;
        }

        /// <summary>1 when the sheet has text (or a blank page is asked for), else 0.</summary>
        public int PageCount
        {
            get
            {
                List<double> xs, ys;
                return Xl.Layout(sheet, out xs, out ys) != null || options.OutputBlankPageWhenNothingToPrint ? 1 : 0;
            }
        }

        /// <summary>The page on white with light grid lines at the options' resolution (blank A4 when the sheet has no text).</summary>
        public SD.Bitmap ToImage(int pageIndex)
        {
            List<double> xs, ys;
            TextPage page = Xl.Layout(sheet, out xs, out ys) ?? new TextPage { Width = 595, Height = 842 };
            float sx = (options.HorizontalResolution > 0 ? options.HorizontalResolution : 96) / 72f;
            float sy = (options.VerticalResolution > 0 ? options.VerticalResolution : 96) / 72f;
            SD.Bitmap bmp = new SD.Bitmap((int)Math.Ceiling(page.Width * sx), (int)Math.Ceiling(page.Height * sy));
            bmp.SetResolution(sx * 72, sy * 72);
            using (SD.Graphics g = SD.Graphics.FromImage(bmp))
            using (SD.Pen pen = new SD.Pen(SD.Color.LightGray))
            {
                g.Clear(SD.Color.White);
                g.TextRenderingHint = SD.Text.TextRenderingHint.AntiAlias;
                if (page.Lines.Count > 0)
                {
                    foreach (double x in xs)
                    {
                        g.DrawLine(pen, (float)x * sx, (float)ys[0] * sy, (float)x * sx, (float)ys[ys.Count - 1] * sy);
                    }
                    foreach (double y in ys)
                    {
                        g.DrawLine(pen, (float)xs[0] * sx, (float)y * sy, (float)xs[xs.Count - 1] * sx, (float)y * sy);
                    }
                }
                foreach (TextLine line in page.Lines)
                {
                    using (SD.Font font = new SD.Font(SD.FontFamily.GenericSansSerif, (float)line.Size * sy, SD.GraphicsUnit.Pixel))
                    {
                        g.DrawString(line.Text, font, SD.Brushes.Black, (float)line.X * sx, (float)line.Y * sy);
                    }
                }
            }
            return bmp;
        }
    }
}
