// Stand-in for QuestPDF (no registry here serves it): the types that the project's documents name.
namespace QuestPDF.Infrastructure {
    public interface IContainer { }

    public interface IComponent {
        void Compose(IContainer container);
    }

    public interface IDocument {
        void Compose(QuestPDF.Fluent.DocumentContainer container);
    }

    public enum Unit { Point, Centimetre, Millimetre }

    /// <summary>A text style; a null field is inherited from the enclosing style.</summary>
    public record TextStyle(float? Size = null, bool? IsBold = null, bool? IsUnderlined = null, string? Color = null) {
        internal static readonly TextStyle Default = new(12, false, false, QuestPDF.Helpers.Colors.Black);

        internal TextStyle Over(TextStyle inherited) =>
            new(Size ?? inherited.Size, IsBold ?? inherited.IsBold, IsUnderlined ?? inherited.IsUnderlined, Color ?? inherited.Color);
    }
}

namespace QuestPDF.Helpers {
    public record PageSize(float Width, float Height) {
        public PageSize Landscape() => new(Height, Width);
    }

    public static class PageSizes {
        public static readonly PageSize A4 = new(595.4f, 842f);
    }

    public static class Colors {
        public const string White = "#FFFFFF";
        public const string Black = "#000000";
    }
}
