// Stand-in for QuestPDF (no registry here serves it): columns, rows, tables and text, each both the
// descriptor that the fluent calls fill and the element that lays the result out.
using System.Text.RegularExpressions;
using PdfSharpCore.Drawing;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>Items stacked top to bottom with a spacing between them; a page may end between two items.</summary>
public class ColumnDescriptor : Element {
    private List<Element> _items = new();
    private float _spacing;

    public void Spacing(float value) => _spacing = value;

    public IContainer Item() {
        var item = new Container { Parent = this };
        _items.Add(item);
        return item;
    }

    internal override (float W, float H) MeasureCore(float width) {
        var sizes = _items.Select(item => item.Measure(width)).ToList();
        return (sizes.Select(s => s.W).DefaultIfEmpty().Max(), sizes.Sum(s => s.H) + _spacing * Math.Max(0, sizes.Count - 1));
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h) {
        foreach (var item in _items) {
            var height = item.Measure(w).H;
            item.Draw(g, x, y, w, height);
            y += height + _spacing;
        }
    }

    internal override (Element? Fit, Element? Next) Split(float width, float height) {
        float used = 0;
        for (int i = 0; i < _items.Count; i++) {
            var top = i == 0 ? 0 : used + _spacing;
            var itemHeight = _items[i].Measure(width).H;
            if (top + itemHeight <= height + 0.01f) {
                used = top + itemHeight;
                continue;
            }
            var (fit, rest) = _items[i].Split(width, height - top);
            var fits = _items.Take(i).Append(fit).OfType<Element>().ToList();
            var rests = _items.Skip(i + 1).Prepend(rest).OfType<Element>().ToList();
            return fits.Count == 0 ? (null, this) : (Part(fits), rests.Count == 0 ? null : Part(rests));
        }
        return (this, null);
    }

    private ColumnDescriptor Part(List<Element> items) {
        var part = (ColumnDescriptor)Copy();
        part._items = items;
        return part;
    }
}

/// <summary>Items side by side, all as tall as the tallest; constant items get their width, relative items share the rest.</summary>
public class RowDescriptor : Element {
    /// <summary>
    /// Unlike QuestPDF, where a row's items can continue onto the next page, a row here has no
    /// Split of its own. It keeps the all-or-nothing default, so a row that does not fit moves
    /// whole to the next page.
    /// </summary>
    private readonly List<(Container Item, bool Constant, float Size)> _items = new();
    private float _spacing;

    public void Spacing(float value) => _spacing = value;

    public IContainer RelativeItem(float size = 1) => Add(false, size);

    public IContainer ConstantItem(float size) => Add(true, size);

    private IContainer Add(bool constant, float size) {
        var item = new Container { Parent = this };
        _items.Add((item, constant, size));
        return item;
    }

    private float[] Widths(float width) =>
        Canvas.Share(_items.Select(i => (i.Constant, i.Size)).ToList(), width - _spacing * Math.Max(0, _items.Count - 1));

    internal override (float W, float H) MeasureCore(float width) {
        var widths = Widths(width);
        return (width, _items.Select((i, n) => i.Item.Measure(widths[n]).H).DefaultIfEmpty().Max());
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h) {
        var widths = Widths(w);
        for (int n = 0; n < _items.Count; n++) {
            _items[n].Item.Draw(g, x, y, widths[n], h);
            x += widths[n] + _spacing;
        }
    }
}

public class TableColumnsDefinitionDescriptor {
    internal readonly List<(bool Constant, float Size)> Columns = new();

    public void ConstantColumn(float width) => Columns.Add((true, width));

    public void RelativeColumn(float size = 1) => Columns.Add((false, size));
}

public class TableCell : Container {
    internal uint? RowIndex, ColumnIndex;
    internal uint Span = 1;

    public TableCell Row(uint index) {
        RowIndex = index;
        return this;
    }

    public TableCell Column(uint index) {
        ColumnIndex = index;
        return this;
    }

    public TableCell ColumnSpan(uint columns) {
        Span = columns;
        return this;
    }
}

public class TableCellDescriptor {
    internal readonly List<TableCell> Cells = new();
    internal Element? Owner;

    public TableCell Cell() {
        var cell = new TableCell { Parent = Owner };
        Cells.Add(cell);
        return cell;
    }
}

/// <summary>
/// Cells in rows and columns: a cell goes where Row and Column put it, else to the next free place.
/// A row is as tall as its tallest cell; a page may end between body rows, and the header rows are
/// repeated on the next page.
/// </summary>
public class TableDescriptor : Element {
    private readonly TableColumnsDefinitionDescriptor _columns = new();
    private readonly TableCellDescriptor _header = new(), _body = new();
    private List<List<TableCell>>? _headerRows, _bodyRows;

    public TableDescriptor() {
        _header.Owner = _body.Owner = this;
    }

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(_columns);

    public void Header(Action<TableCellDescriptor> handler) => handler(_header);

    public TableCell Cell() => _body.Cell();

    private List<List<TableCell>> HeaderRows => _headerRows ??= Place(_header.Cells);

    private List<List<TableCell>> BodyRows => _bodyRows ??= Place(_body.Cells);

    private List<List<TableCell>> Place(List<TableCell> cells) {
        var rows = new List<List<TableCell>>();
        uint row = 1, column = 1, count = (uint)_columns.Columns.Count;
        foreach (var cell in cells) {
            if (cell.RowIndex == null || cell.ColumnIndex == null) {
                while (column > 1 && column + cell.Span - 1 > count || Taken(rows, row, column, cell.Span)) {
                    if (++column > count) {
                        (row, column) = (row + 1, 1);
                    }
                }
                (cell.RowIndex, cell.ColumnIndex) = (cell.RowIndex ?? row, cell.ColumnIndex ?? column);
            }
            while (rows.Count < cell.RowIndex) {
                rows.Add(new());
            }
            rows[(int)cell.RowIndex - 1].Add(cell);
            (row, column) = (cell.RowIndex.Value, cell.ColumnIndex.Value + cell.Span);
        }
        return rows;
    }

    private static bool Taken(List<List<TableCell>> rows, uint row, uint column, uint span) =>
        rows.Count >= row && rows[(int)row - 1].Any(c => c.ColumnIndex < column + span && column < c.ColumnIndex + c.Span);

    private static float CellX(TableCell cell, float[] widths) => widths.Take((int)cell.ColumnIndex!.Value - 1).Sum();

    private static float CellWidth(TableCell cell, float[] widths) =>
        widths.Skip((int)cell.ColumnIndex!.Value - 1).Take((int)cell.Span).Sum();

    private static float RowHeight(List<TableCell> row, float[] widths) =>
        row.Select(cell => cell.Measure(CellWidth(cell, widths)).H).DefaultIfEmpty().Max();

    internal override (float W, float H) MeasureCore(float width) {
        var widths = Canvas.Share(_columns.Columns, width);
        return (width, HeaderRows.Concat(BodyRows).Sum(row => RowHeight(row, widths)));
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h) {
        var widths = Canvas.Share(_columns.Columns, w);
        foreach (var row in HeaderRows.Concat(BodyRows)) {
            var height = RowHeight(row, widths);
            foreach (var cell in row) {
                cell.Draw(g, x + CellX(cell, widths), y, CellWidth(cell, widths), height);
            }
            y += height;
        }
    }

    internal override (Element? Fit, Element? Next) Split(float width, float height) {
        var widths = Canvas.Share(_columns.Columns, width);
        var used = HeaderRows.Sum(row => RowHeight(row, widths));
        var fits = 0;
        while (fits < BodyRows.Count && used + RowHeight(BodyRows[fits], widths) <= height + 0.01f) {
            used += RowHeight(BodyRows[fits++], widths);
        }
        if (fits == BodyRows.Count) {
            return (this, null);
        }
        return fits == 0 ? (null, this) : (Part(BodyRows.Take(fits)), Part(BodyRows.Skip(fits)));
    }

    private TableDescriptor Part(IEnumerable<List<TableCell>> rows) {
        var part = (TableDescriptor)Copy();
        (part._headerRows, part._bodyRows) = (HeaderRows, rows.ToList());
        return part;
    }
}

public class TextSpanDescriptor {
    internal readonly string Text;
    internal bool PageNumber;
    internal TextStyle Style = new();

    internal TextSpanDescriptor(string text) {
        Text = text;
    }

    public TextSpanDescriptor FontSize(float size) => Set(Style.FontSize(size));

    public TextSpanDescriptor SemiBold() => Set(Style.SemiBold());

    public TextSpanDescriptor Bold() => Set(Style.Bold());

    public TextSpanDescriptor Underline() => Set(Style.Underline());

    public TextSpanDescriptor FontColor(string color) => Set(Style.FontColor(color));

    private TextSpanDescriptor Set(TextStyle style) {
        Style = style;
        return this;
    }
}

/// <summary>Spans of text, wrapped at spaces (or inside a word longer than the width) into lines.</summary>
public class TextDescriptor : Element {
    private record Line(List<(string Text, XFont Font, XColor Color, float X)> Pieces) {
        public float Height;
    }

    private readonly List<TextSpanDescriptor> _spans = new();
    private List<Line> _lines = new();

    public TextSpanDescriptor Span(string? text) {
        var span = new TextSpanDescriptor(text ?? string.Empty);
        _spans.Add(span);
        return span;
    }

    public TextSpanDescriptor CurrentPageNumber() {
        var span = Span(null);
        span.PageNumber = true;
        return span;
    }

    internal override (float W, float H) MeasureCore(float width) {
        _lines = new() { new(new()) };
        float x = 0, widest = 0;
        foreach (var span in _spans) {
            var style = span.Style.Over(Style);
            var font = Canvas.Font(style);
            var color = Canvas.Color(style.Color!);
            var height = (float)font.GetHeight();
            _lines[^1].Height = Math.Max(_lines[^1].Height, height);
            var text = span.PageNumber ? Canvas.PageNumber.ToString() : span.Text;
            foreach (Match match in Regex.Matches(text, @"\S+\s*|\s+")) {
                var word = match.Value;
                while (true) {
                    var visible = Canvas.Width(word.TrimEnd(), font);
                    if (x > 0 && x + visible > width + 0.01f) {
                        _lines.Add(new(new()) { Height = height });
                        x = 0;
                    }
                    var take = word.Length;
                    while (take > 1 && visible > width + 0.01f) {
                        visible = Canvas.Width(word[..--take].TrimEnd(), font);
                    }
                    _lines[^1].Pieces.Add((word[..take], font, color, x));
                    widest = Math.Max(widest, x + visible);
                    x += Canvas.Width(word[..take], font);
                    if (take == word.Length) {
                        break;
                    }
                    word = word[take..];
                    _lines.Add(new(new()) { Height = height });
                    x = 0;
                }
            }
        }
        return (widest, _lines.Sum(line => line.Height));
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h) {
        Measure(w);
        foreach (var line in _lines) {
            foreach (var piece in line.Pieces) {
                g.DrawString(piece.Text, piece.Font, new XSolidBrush(piece.Color), x + piece.X, y, XStringFormats.TopLeft);
            }
            y += line.Height;
        }
    }
}
