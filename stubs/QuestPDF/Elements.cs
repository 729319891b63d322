// Stand-in for QuestPDF (no registry here serves it): the elements that a document is composed of,
// each measured for a width, split at a page's end and drawn with PdfSharpCore.
using System.Collections.Concurrent;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

public abstract class Element {
    internal Element? Parent;
    // Bumped for every page, so that sizes measured for an earlier page are measured again.
    internal static int Generation;
    private int _generation = -1;
    private float _width;
    private (float W, float H) _size;

    internal virtual TextStyle Style => Parent?.Style ?? TextStyle.Default;

    /// <summary>The size the element wants when it is given this width.</summary>
    internal (float W, float H) Measure(float width) {
        if (_generation != Generation || _width != width) {
            _size = MeasureCore(width);
            (_generation, _width) = (Generation, width);
        }
        return _size;
    }

    internal abstract (float W, float H) MeasureCore(float width);

    internal abstract void Draw(XGraphics g, float x, float y, float w, float h);

    /// <summary>The part that fits in the height and the part left for the next page; by default all or nothing.</summary>
    internal virtual (Element? Fit, Element? Next) Split(float width, float height) =>
        Measure(width).H <= height + 0.01f ? (this, null) : (null, this);

    internal Element Copy() {
        var copy = (Element)MemberwiseClone();
        copy._generation = -1;
        return copy;
    }
}

/// <summary>A slot for one child; the wrappers below add padding, borders, alignment and so on.</summary>
public class Container : Element, IContainer {
    internal Element? Child;

    internal virtual bool Splits => true;

    internal virtual (float L, float T, float R, float B) Insets => default;

    internal override (float W, float H) MeasureCore(float width) {
        var (l, t, r, b) = Insets;
        var (w, h) = Child?.Measure(Math.Max(0, width - l - r)) ?? (0, 0);
        return (w + l + r, h + t + b);
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h) {
        var (l, t, r, b) = Insets;
        Child?.Draw(g, x + l, y + t, Math.Max(0, w - l - r), Math.Max(0, h - t - b));
    }

    internal override (Element? Fit, Element? Next) Split(float width, float height) {
        if (!Splits || Child == null) {
            return base.Split(width, height);
        }
        var (l, t, r, b) = Insets;
        var (fit, rest) = Child.Split(Math.Max(0, width - l - r), height - t - b);
        return (With(fit), With(rest));
    }

    private Element? With(Element? child) {
        if (child == null) {
            return null;
        }
        if (child == Child) {
            return this;
        }
        var copy = (Container)Copy();
        copy.Child = child;
        return copy;
    }
}

internal class Padding : Container {
    internal float L, T, R, B;
    internal override (float L, float T, float R, float B) Insets => (L, T, R, B);
}

internal class Border : Container {
    internal float Left, Top, Right, Bottom;
    internal string Color = QuestPDF.Helpers.Colors.Black;

    internal override void Draw(XGraphics g, float x, float y, float w, float h) {
        base.Draw(g, x, y, w, h);
        var color = Canvas.Color(Color);
        if (Top > 0) g.DrawLine(new XPen(color, Top), x, y, x + w, y);
        if (Bottom > 0) g.DrawLine(new XPen(color, Bottom), x, y + h, x + w, y + h);
        if (Left > 0) g.DrawLine(new XPen(color, Left), x, y, x, y + h);
        if (Right > 0) g.DrawLine(new XPen(color, Right), x + w, y, x + w, y + h);
    }
}

internal class Background : Container {
    internal string Color = QuestPDF.Helpers.Colors.White;

    internal override void Draw(XGraphics g, float x, float y, float w, float h) {
        g.DrawRectangle(new XSolidBrush(Canvas.Color(Color)), x, y, w, h);
        base.Draw(g, x, y, w, h);
    }
}

/// <summary>Sets the text style of everything inside it.</summary>
internal class StyleBox : Container {
    internal Func<TextStyle, TextStyle> Apply = style => style;
    internal override TextStyle Style => Apply(Parent?.Style ?? TextStyle.Default);
}

/// <summary>Kept whole on one page.</summary>
internal class Entire : Container {
    internal override bool Splits => false;
}

/// <summary>Gives its child only the room it wants, placed at a fraction of the free room (0 left or top, 1 right or bottom).</summary>
internal class Align : Entire {
    internal float? Horizontal, Vertical;

    internal override void Draw(XGraphics g, float x, float y, float w, float h) {
        var (cw, ch) = Child?.Measure(w) ?? (0, 0);
        if (Horizontal is float hx) {
            cw = Math.Min(cw, w);
            (x, w) = (x + (w - cw) * hx, cw);
        }
        if (Vertical is float vy) {
            ch = Math.Min(ch, h);
            (y, h) = (y + (h - ch) * vy, ch);
        }
        base.Draw(g, x, y, w, h);
    }
}

internal class Constraint : Entire {
    internal float? Width, Height;
    internal float MinWidth, MinHeight;
    internal bool ExtendHorizontal;

    internal override (float W, float H) MeasureCore(float width) {
        var (w, h) = base.MeasureCore(Width ?? width);
        return (Width ?? (ExtendHorizontal ? width : Math.Max(w, MinWidth)), Height ?? Math.Max(h, MinHeight));
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h) =>
        base.Draw(g, x, y, Width ?? w, Height ?? h);
}

/// <summary>Fonts, measuring and colours on PdfSharpCore, with DejaVu Sans from Debian's fonts-dejavu-core.</summary>
internal class Canvas : IFontResolver {
    private const string FontFolder = "/usr/share/fonts/truetype/dejavu/";
    private static readonly ConcurrentDictionary<(float, bool, bool), XFont> Fonts = new();
    [ThreadStatic] private static XGraphics? _measurer;
    // The number of the page being laid out, for CurrentPageNumber.
    [ThreadStatic] internal static int PageNumber;

    static Canvas() {
        GlobalFontSettings.FontResolver = new Canvas();
    }

    public string DefaultFontName => "DejaVu Sans";

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
        new(isBold ? "DejaVuSans-Bold" : "DejaVuSans");

    public byte[] GetFont(string faceName) => File.ReadAllBytes(FontFolder + faceName + ".ttf");

    internal static XFont Font(TextStyle style) =>
        Fonts.GetOrAdd((style.Size ?? 12, style.IsBold == true, style.IsUnderlined == true), key => new XFont("DejaVu Sans", key.Item1,
            (key.Item2 ? XFontStyle.Bold : XFontStyle.Regular) | (key.Item3 ? XFontStyle.Underline : XFontStyle.Regular),
            new XPdfFontOptions(PdfFontEncoding.Unicode)));

    internal static float Width(string text, XFont font) {
        _measurer ??= XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
        return text.Length == 0 ? 0 : (float)_measurer.MeasureString(text, font).Width;
    }

    internal static float Points(float value, Unit unit) =>
        unit switch { Unit.Centimetre => value * 72 / 2.54f, Unit.Millimetre => value * 72 / 25.4f, _ => value };

    internal static XColor Color(string hex) {
        var rgb = Convert.ToInt32(hex.TrimStart('#'), 16);
        return XColor.FromArgb(255, (rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
    }

    /// <summary>Widths of constant parts as given, the rest shared among the relative parts by their weights.</summary>
    internal static float[] Share(IReadOnlyList<(bool Constant, float Size)> parts, float width) {
        var free = Math.Max(0, width - parts.Where(p => p.Constant).Sum(p => p.Size));
        var weights = parts.Where(p => !p.Constant).Sum(p => p.Size);
        return parts.Select(p => p.Constant ? p.Size : weights > 0 ? free * p.Size / weights : 0).ToArray();
    }
}
