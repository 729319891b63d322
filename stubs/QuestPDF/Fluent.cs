// Stand-in for QuestPDF (no registry here serves it): the fluent calls, pages and PDF output.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public static class TextStyleExtensions {
    public static TextStyle FontSize(this TextStyle style, float size) => style with { Size = size };

    // DejaVu Sans has no semi-bold face: semi-bold is drawn bold.
    public static TextStyle SemiBold(this TextStyle style) => style with { IsBold = true };

    public static TextStyle Bold(this TextStyle style) => style with { IsBold = true };

    public static TextStyle Underline(this TextStyle style) => style with { IsUnderlined = true };

    public static TextStyle FontColor(this TextStyle style, string color) => style with { Color = color };
}

public static class ContainerExtensions {
    private static T Set<T>(IContainer container, T child) where T : Element {
        var slot = (Container)container;
        slot.Child = child;
        child.Parent = slot;
        return child;
    }

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static void Component(this IContainer container, IComponent component) => component.Compose(container);

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler) => handler(Set(container, new ColumnDescriptor()));

    public static void Row(this IContainer container, Action<RowDescriptor> handler) => handler(Set(container, new RowDescriptor()));

    public static void Table(this IContainer container, Action<TableDescriptor> handler) => handler(Set(container, new TableDescriptor()));

    public static TextSpanDescriptor Text(this IContainer container, string? text) => Set(container, new TextDescriptor()).Span(text);

    public static void Text(this IContainer container, Action<TextDescriptor> handler) => handler(Set(container, new TextDescriptor()));

    public static IContainer Padding(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, value, value, value, value, unit);

    public static IContainer PaddingVertical(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, 0, value, 0, value, unit);

    public static IContainer PaddingHorizontal(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, value, 0, value, 0, unit);

    public static IContainer PaddingTop(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, 0, value, 0, 0, unit);

    public static IContainer PaddingBottom(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, 0, 0, 0, value, unit);

    private static IContainer Pad(IContainer container, float left, float top, float right, float bottom, Unit unit) {
        var point = Canvas.Points(1, unit);
        return Set(container, new Padding { L = left * point, T = top * point, R = right * point, B = bottom * point });
    }

    public static IContainer Border(this IContainer container, float width) =>
        Set(container, new Border { Left = width, Top = width, Right = width, Bottom = width });

    public static IContainer BorderTop(this IContainer container, float width) => Set(container, new Border { Top = width });

    public static IContainer BorderBottom(this IContainer container, float width) => Set(container, new Border { Bottom = width });

    /// <summary>Colours the border just set on this container.</summary>
    public static IContainer BorderColor(this IContainer container, string color) {
        if (container is Border border) {
            border.Color = color;
        }
        return container;
    }

    public static IContainer Background(this IContainer container, string color) => Set(container, new Background { Color = color });

    public static IContainer AlignLeft(this IContainer container) => Set(container, new Align { Horizontal = 0 });

    public static IContainer AlignCenter(this IContainer container) => Set(container, new Align { Horizontal = 0.5f });

    public static IContainer AlignRight(this IContainer container) => Set(container, new Align { Horizontal = 1 });

    public static IContainer AlignTop(this IContainer container) => Set(container, new Align { Vertical = 0 });

    public static IContainer AlignMiddle(this IContainer container) => Set(container, new Align { Vertical = 0.5f });

    public static IContainer Width(this IContainer container, float width) => Set(container, new Constraint { Width = width });

    public static IContainer Height(this IContainer container, float height) => Set(container, new Constraint { Height = height });

    public static IContainer MinWidth(this IContainer container, float width) => Set(container, new Constraint { MinWidth = width });

    public static IContainer MinHeight(this IContainer container, float height) => Set(container, new Constraint { MinHeight = height });

    public static IContainer ExtendHorizontal(this IContainer container) => Set(container, new Constraint { ExtendHorizontal = true });

    // Nothing but a table's header rows is drawn again on a later page, so this changes nothing here.
    public static IContainer ShowOnce(this IContainer container) => container;

    public static IContainer ShowEntire(this IContainer container) => Set(container, new Entire());

    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> style) =>
        Set(container, new StyleBox { Apply = style });
}

/// <summary>One page setup: its content flows over as many pages as it needs, each with the header and footer.</summary>
public class PageDescriptor {
    private readonly StyleBox _style = new();
    private readonly Container _header, _content, _footer;
    private PageSize _size = PageSizes.A4;
    private float _margin;
    private string _color = Colors.White;

    internal PageDescriptor() {
        _header = new Container { Parent = _style };
        _content = new Container { Parent = _style };
        _footer = new Container { Parent = _style };
    }

    public void Size(PageSize size) => _size = size;

    public void Margin(float value, Unit unit = Unit.Point) => _margin = Canvas.Points(value, unit);

    public void PageColor(string color) => _color = color;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => _style.Apply = style;

    public IContainer Header() => _header;

    public IContainer Content() => _content;

    public IContainer Footer() => _footer;

    internal void Render(PdfDocument pdf) {
        Element? rest = _content;
        while (rest != null) {
            Element.Generation++;
            Canvas.PageNumber++;
            var page = pdf.AddPage();
            (page.Width, page.Height) = (_size.Width, _size.Height);
            using var g = XGraphics.FromPdfPage(page);
            g.DrawRectangle(new XSolidBrush(Canvas.Color(_color)), 0, 0, _size.Width, _size.Height);
            var width = _size.Width - 2 * _margin;
            var top = _margin + _header.Measure(width).H;
            var footerHeight = _footer.Measure(width).H;
            var bottom = _size.Height - _margin - footerHeight;
            _header.Draw(g, _margin, _margin, width, top - _margin);
            _footer.Draw(g, _margin, bottom, width, footerHeight);
            var (fit, next) = rest.Split(width, bottom - top);
            // This stub never throws here. QuestPDF itself raises a layout exception when content
            // cannot fit on any page.
            if (fit == null) {
                // Taller than a whole page: drawn anyway, cut off at the page's end.
                (fit, next) = (rest, null);
            }
            fit.Draw(g, _margin, top, width, fit.Measure(width).H);
            rest = next;
        }
    }
}

public class DocumentContainer {
    internal readonly List<PageDescriptor> Pages = new();

    public void Page(Action<PageDescriptor> handler) {
        var page = new PageDescriptor();
        handler(page);
        Pages.Add(page);
    }
}

public class Document : IDocument {
    private readonly Action<DocumentContainer> _handler;

    private Document(Action<DocumentContainer> handler) {
        _handler = handler;
    }

    public static Document Create(Action<DocumentContainer> handler) => new(handler);

    public void Compose(DocumentContainer container) => _handler(container);
}

public static class GenerateExtensions {
    public static void GeneratePdf(this IDocument document, Stream stream) {
        var container = new DocumentContainer();
        document.Compose(container);
        using var pdf = new PdfDocument();
        Canvas.PageNumber = 0;
        container.Pages.ForEach(page => page.Render(pdf));
        if (pdf.PageCount == 0) {
            pdf.AddPage();
        }
        pdf.Save(stream, false);
    }

    public static void GeneratePdf(this IDocument document, string filePath) {
        using var file = File.Create(filePath);
        document.GeneratePdf(file);
    }
}
