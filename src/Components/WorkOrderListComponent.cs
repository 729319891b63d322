/*
 * Renders work-order rows as a PDF table using QuestPDF. Compose defines seven columns and a
 * header styled by HeaderCell. It then emits seven body cells per order in column order, so each
 * order fills exactly one table row. BodyCell shades alternate rows, and DownHours blanks zero
 * values.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components;

/// <summary>
/// The landscape work-order bulk-print list — gray header, dark text,
/// zebra stripes with no side borders.
/// </summary>
public class WorkOrderListComponent : IComponent
{
    private readonly IReadOnlyList<WorkOrderPdfRow> _orders;

    private const string ZebraBackground = "#F5F7F9";

    public WorkOrderListComponent(IReadOnlyList<WorkOrderPdfRow> orders)
    {
        _orders = orders;
    }

    public void Compose(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(18); // check box
                columns.ConstantColumn(62); // order
                // Constant widths are in points. The remaining width is split between the relative
                // columns in the ratio 2:4:1.4, so description gets 4 of every 7.4 shares.
                columns.RelativeColumn(2); // asset
                columns.RelativeColumn(4); // description
                columns.RelativeColumn(1.4f); // craft
                columns.ConstantColumn(32); // type
                columns.ConstantColumn(42); // down hrs
            });

            table.Header(header =>
            {
                // The empty header cell still has to be emitted so the header has seven cells to
                // match the seven columns.
                header.Cell().Element(HeaderCell).Text("");
                header.Cell().Element(HeaderCell).Text("ORDER");
                header.Cell().Element(HeaderCell).Text("ASSET");
                header.Cell().Element(HeaderCell).Text("DESCRIPTION");
                header.Cell().Element(HeaderCell).Text("CRAFT");
                header.Cell().Element(HeaderCell).AlignCenter().Text("TYPE");
                header.Cell().Element(HeaderCell).AlignCenter().Text("DOWN HRS");
            });

            var i = 0;
            foreach (var o in _orders)
            {
                // i starts at 0, so the second, fourth and later even-numbered rows (i = 1, 3, …)
                // are shaded.
                var shaded = i % 2 == 1; i++;
                // This cell holds no text, only an empty 9×9 bordered square at the top centre.
                table.Cell().Element(c => BodyCell(c, shaded)).AlignTop().AlignCenter()
                    .Width(9).Height(9).Border(1).BorderColor("#757575");
                table.Cell().Element(c => BodyCell(c, shaded)).Text(WoPdf.Dash(o.WorkOrderName)).FontSize(9);
                table.Cell().Element(c => BodyCell(c, shaded)).Text(WoPdf.Dash(o.AssetName)).FontSize(9);
                table.Cell().Element(c => BodyCell(c, shaded)).Text(WoPdf.Dash(o.Title)).FontSize(9);
                table.Cell().Element(c => BodyCell(c, shaded)).Text(WoPdf.Dash(o.CraftName)).FontSize(9);
                // A null TypeCode prints as empty text instead of going through WoPdf.Dash.
                table.Cell().Element(c => BodyCell(c, shaded)).AlignCenter().Text(o.TypeCode ?? "").FontSize(9);
                table.Cell().Element(c => BodyCell(c, shaded)).AlignCenter().Text(DownHours(o.DownHours)).FontSize(9);
            }
        });
    }

    /// Down-hours cell is blank when 0 — read from the DownHours value directly.
    private static string DownHours(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "";
        // Values such as "0" or "0.00" parse to zero and print blank. "1.5" or unparseable text
        // like "n/a" is returned unchanged.
        return decimal.TryParse(value, out var hours) && hours == 0 ? "" : value;
    }

    private static IContainer HeaderCell(IContainer container) =>
        container
            .Background("#e0e0e0")
            .BorderBottom(1).BorderColor("#757575")
            .PaddingVertical(4).PaddingHorizontal(3)
            .DefaultTextStyle(x => x.FontSize(8).SemiBold().FontColor("#424242"));

    private static IContainer BodyCell(IContainer container, bool shaded)
    {
        // ShowEntire keeps a cell's content from being split across pages.
        var c = shaded ? container.Background(ZebraBackground) : container;
        return c
            .ShowEntire()
            .BorderBottom(1).BorderColor("#bdbdbd")
            .PaddingVertical(4).PaddingHorizontal(3);
    }
}
