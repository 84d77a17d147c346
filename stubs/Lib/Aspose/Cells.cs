// Stands in for Aspose.Cells (paid licence, not served): the members the .xls exports use (a
// workbook of cells with values and styles: font, centring, wrapping, thin borders, row heights,
// column widths) and its saving as Excel 97-2003 to a stream or to the browser, which NPOI writes;
// and `new Workbook(path).Save(pdf, SaveFormat.Pdf)`, which LibreOffice converts. Licence: see
// License.cs; as the real library does without a licence, each saved workbook gets a last sheet
// named "Evaluation Warning".
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using SharePint.Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Aspose.Cells
{
    public enum SaveFormat
    {
        Excel97To2003 = 5,
        Xls = 5,
        Pdf = 13,
    }

    public enum ContentDisposition
    {
        Attachment,
        Inline,
    }

    public enum TextAlignmentType
    {
        General,
        Center,
    }

    public enum BorderType
    {
        LeftBorder = 1,
        RightBorder = 2,
        TopBorder = 4,
        BottomBorder = 8,
    }

    public enum CellBorderType
    {
        None,
        Thin,
    }

    public class XlsSaveOptions
    {
        public XlsSaveOptions(SaveFormat saveFormat) { SaveFormat = saveFormat; }

        internal SaveFormat SaveFormat { get; }
    }

    public class Workbook
    {
        readonly string file;

        public Workbook()
        {
            Worksheets = new WorksheetCollection();
            Styles = new StyleCollection();
        }

        // The loaded workbook is only ever saved as PDF by its callers, so the file is kept as it is.
        public Workbook(string file) : this()
        {
            // Only checks that the file exists and keeps its path; its sheets are not read, so
            // Worksheets holds one empty Sheet1, unlike Aspose.Cells, which loads the workbook's
            // contents.
            if (!File.Exists(file)) throw new FileNotFoundException("Could not find file.", file);
            this.file = file;
        }

        public WorksheetCollection Worksheets { get; }

        public StyleCollection Styles { get; }

        /// <summary>
        /// saveOptions is ignored and the output is always Excel 97-2003, whereas Aspose.Cells
        /// writes the format the options name.
        /// </summary>
        public void Save(Stream stream, XlsSaveOptions saveOptions) => ToXls().Write(stream, true);

        public void Save(HttpResponse response, string fileName, ContentDisposition contentDisposition, XlsSaveOptions saveOptions)
        {
            var xls = new MemoryStream();
            Save(xls, saveOptions);
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.AddHeader("Content-Disposition", (contentDisposition == ContentDisposition.Attachment ? "attachment" : "inline") + "; filename=" + fileName);
            response.BinaryWrite(xls.ToArray());
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            // Any format but PDF throws here, while Aspose.Cells saves a file in the many formats
            // SaveFormat offers.
            if (saveFormat != SaveFormat.Pdf) throw new NotSupportedException("Only PDF saving to a file is stood in for.");
            if (file != null)
            {
                LibreOffice.ToPdf(file, fileName);
                return;
            }
            var xls = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                using (var stream = File.Create(xls)) Save(stream, new XlsSaveOptions(SaveFormat.Excel97To2003));
                LibreOffice.ToPdf(xls, fileName);
            }
            finally
            {
                File.Delete(xls);
            }
        }

        HSSFWorkbook ToXls()
        {
            var book = new HSSFWorkbook();
            var made = new Dictionary<(Style, bool), ICellStyle>();
            foreach (var worksheet in Worksheets.Sheets)
            {
                var sheet = book.CreateSheet(worksheet.Name);
                var cells = worksheet.Cells;
                foreach (var width in cells.ColumnWidths) sheet.SetColumnWidth(width.Key, (int)Math.Min(255 * 256, width.Value * 256));
                foreach (var height in cells.RowHeights) Row(sheet, height.Key).HeightInPoints = (float)height.Value;
                foreach (var item in cells.Items)
                {
                    var cell = Row(sheet, item.Key.Item1).CreateCell(item.Key.Item2);
                    var value = item.Value.Value;
                    switch (value)
                    {
                        case null: break;
                        case string s: cell.SetCellValue(s); break;
                        case bool b: cell.SetCellValue(b); break;
                        case DateTime d: cell.SetCellValue(d); break;
                        case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Decimal:
                            cell.SetCellValue(Convert.ToDouble(n)); break;
                        default: cell.SetCellValue(value.ToString()); break;
                    }
                    var style = item.Value.Style;
                    var isDate = value is DateTime;
                    if (style == null && !isDate) continue;
                    if (!made.TryGetValue((style, isDate), out var cellStyle))
                        made[(style, isDate)] = cellStyle = MakeStyle(book, style, isDate);
                    cell.CellStyle = cellStyle;
                }
            }
            book.CreateSheet("Evaluation Warning").CreateRow(0).CreateCell(0)
                .SetCellValue("Evaluation Only. Written by the Aspose.Cells stand-in with no licence set.");
            return book;
        }

        static IRow Row(ISheet sheet, int index) => sheet.GetRow(index) ?? sheet.CreateRow(index);

        static ICellStyle MakeStyle(HSSFWorkbook book, Style style, bool isDate)
        {
            var made = book.CreateCellStyle();
            if (isDate) made.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
            if (style == null) return made;
            if (style.HorizontalAlignment == TextAlignmentType.Center) made.Alignment = HorizontalAlignment.Center;
            made.WrapText = style.IsTextWrapped;
            made.BorderLeft = Line(style.Borders[BorderType.LeftBorder]);
            made.BorderRight = Line(style.Borders[BorderType.RightBorder]);
            made.BorderTop = Line(style.Borders[BorderType.TopBorder]);
            made.BorderBottom = Line(style.Borders[BorderType.BottomBorder]);
            var font = book.CreateFont();
            if (style.Font.Name != null) font.FontName = style.Font.Name;
            font.FontHeightInPoints = style.Font.Size;
            font.IsBold = style.Font.IsBold;
            if (!style.Font.Color.IsEmpty)
                font.Color = book.GetCustomPalette().FindSimilarColor(style.Font.Color.R, style.Font.Color.G, style.Font.Color.B).Indexed;
            made.SetFont(font);
            return made;
        }

        static BorderStyle Line(Border border) => border.LineStyle == CellBorderType.Thin ? BorderStyle.Thin : BorderStyle.None;
    }

    public class WorksheetCollection
    {
        internal readonly List<Worksheet> Sheets = new List<Worksheet> { new Worksheet("Sheet1") };

        public Worksheet this[int index] => Sheets[index];
    }

    public class Worksheet
    {
        internal Worksheet(string name) { Name = name; }

        internal string Name { get; }

        public Cells Cells { get; } = new Cells();
    }

    public class Cells
    {
        internal readonly SortedDictionary<(int, int), Cell> Items = new SortedDictionary<(int, int), Cell>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();

        public Cell this[int row, int column]
        {
            get
            {
                if (!Items.TryGetValue((row, column), out var cell)) Items[(row, column)] = cell = new Cell();
                return cell;
            }
        }

        public void SetRowHeight(int row, double height) => RowHeights[row] = height;

        public void SetColumnWidth(int column, double width) => ColumnWidths[column] = width;
    }

    public class Cell
    {
        internal object Value;
        internal Style Style;

        public void PutValue(object value) => Value = value;

        public void SetStyle(Style style) => Style = style;
    }

    public class StyleCollection
    {
        readonly List<Style> styles = new List<Style>();

        public int Add()
        {
            styles.Add(new Style());
            return styles.Count - 1;
        }

        public Style this[int index] => styles[index];
    }

    public class Style
    {
        public TextAlignmentType HorizontalAlignment { get; set; }

        public TextFont Font { get; } = new TextFont();

        public bool IsTextWrapped { get; set; }

        public BorderCollection Borders { get; } = new BorderCollection();

        // Aspose names this type Font; it is nested here so that it does not clash with
        // System.Drawing.Font in files that import both namespaces (Areas/Manager WordController.4).
        public class TextFont
        {
            public string Name { get; set; }

            public int Size { get; set; } = 10;

            public bool IsBold { get; set; }

            public System.Drawing.Color Color { get; set; }
        }
    }

    public class BorderCollection
    {
        readonly Dictionary<BorderType, Border> borders = new Dictionary<BorderType, Border>();

        public Border this[BorderType borderType]
        {
            get
            {
                if (!borders.TryGetValue(borderType, out var border)) borders[borderType] = border = new Border();
                return border;
            }
        }
    }

    public class Border
    {
        public CellBorderType LineStyle { get; set; }
    }
}
