/*
 * Holds one work order as plain strings and draws it with two QuestPDF components. The header
 * shows the order name, type code and open or closed status, and the body shows labeled field
 * boxes, a shaded comments box and blank areas for handwritten notes and sign-off. Both components
 * keep the row passed to their constructor and read it only when Compose runs, so the row must be
 * filled before the PDF is generated. A static helper supplies the dash shown for blank values and
 * the text for down-day codes, and the list header uses it too.
 */
using MES.Framework.API.Components;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components;

/// <summary>
/// Every value is a string that the components print as given; nothing here parses numbers or
/// dates.
/// </summary>
public class WorkOrderPdfRow {
    public string? WorkOrderName { get; set; }
    public string? Title { get; set; }
    public string? AssetName { get; set; }
    public string? TypeCode { get; set; }
    public string? CraftName { get; set; }
    public string? DownHours { get; set; }
    public string? DownDayCode { get; set; }
    public string? Status { get; set; }
    public string? PlannedHours { get; set; }
    public string? Workers { get; set; }
    public string? OpenedBy { get; set; }
    public string? OpenTimestamp { get; set; }
    public string? CloseTimestamp { get; set; }
    public string? ClosedBy { get; set; }
    public string? Comments { get; set; }
}

internal static class WoPdf {
    /// <summary>
    /// Null, empty or whitespace-only input becomes "-" so an empty box still shows a mark; for
    /// example "  " prints "-" and "A1" prints "A1".
    /// </summary>
    public static string Dash(string? value) => string.IsNullOrWhiteSpace(value) ? "-" : value!;
    /// <summary>
    /// Only the exact, case-sensitive codes "D" and "N" get their own labels; any other code,
    /// including null or lowercase, prints "Not required".
    /// </summary>
    public static string DownDayLabel(string? code) => code == "D" ? "Any down day" : code == "N" ? "Next down day" : "Not required";
}

public class WorkOrderHeaderComponent : IComponent {
    private readonly WorkOrderPdfRow _wo;

    public WorkOrderHeaderComponent(WorkOrderPdfRow wo) {
        _wo = wo;
    }

    public void Compose(IContainer container) {
        // Only the exact status "C" counts as closed; null, empty or any other code prints OPEN.
        var status = _wo.Status == "C" ? "CLOSED" : "OPEN";

        container
            .BorderBottom(2).BorderColor("#757575").PaddingBottom(5)
            .Row(row => {
                row.RelativeItem().Column(c => {
                    c.Item().Text("DORVATOR CMMS  -  WORK ORDER").FontSize(9).FontColor("#757575");
                    c.Item().Text($"WORK ORDER: {WoPdf.Dash(_wo.WorkOrderName)}").FontSize(16).SemiBold();
                });

                // The right column is a fixed 120 points wide, and the left column takes whatever
                // width remains.
                row.ConstantItem(120).AlignRight().Column(c => {
                    // The type code is printed without passing through Dash, so an empty code
                    // leaves this line blank.
                    c.Item().AlignRight().Text(_wo.TypeCode).FontSize(16).SemiBold();
                    c.Item().AlignRight().Text(status).FontSize(10).FontColor("#616161");
                });
            });
    }
}

public class WorkOrderComponent : IComponent {
    private readonly WorkOrderPdfRow _wo;
    private const string CommentsBackground = "#E9F2F8";

    public WorkOrderComponent(WorkOrderPdfRow wo) {
        _wo = wo;
    }

    public void Compose(IContainer container) {
        container.Column(col => {
            col.Spacing(6);
            // The title box sits on its own full-width line above the field rows.
            col.Item().Border(1).BorderColor("#757575").Padding(6).Column(y => {
                y.Item().Text("Title").FontSize(8).FontColor("#757575");
                y.Item().Text(WoPdf.Dash(_wo.Title)).FontSize(13).SemiBold();
            });
            // The relative widths 2:1:1 give the asset box half the row and the opener and open
            // time a quarter each.
            col.Item().Row(row => {
                row.Spacing(6);
                Field(row.RelativeItem(2), "Asset", _wo.AssetName);
                Field(row.RelativeItem(1), "Opened by", _wo.OpenedBy);
                Field(row.RelativeItem(1), "Opened", _wo.OpenTimestamp);
            });
            col.Item().Row(row => {
                row.Spacing(6);
                Field(row.RelativeItem(1), "Craft", _wo.CraftName);
                Field(row.RelativeItem(1), "Planned Hours", _wo.PlannedHours);
                Field(row.RelativeItem(1), "Workers", _wo.Workers);
                Field(row.RelativeItem(1), "Down Hours", _wo.DownHours);
                // The down-day box shows the mapped label, not the raw code.
                Field(row.RelativeItem(1), "Down day", WoPdf.DownDayLabel(_wo.DownDayCode));
            });
            // MinHeight keeps this box at least 60 points tall even when it is empty; a null
            // comment prints as empty text instead of a dash.
            col.Item().Background(CommentsBackground).Border(1).BorderColor("#bdbdbd").Padding(8).MinHeight(60).Column(y => {
                y.Item().Text("Comments").FontSize(9).SemiBold().FontColor("#757575");
                y.Item().PaddingTop(3).Text(_wo.Comments ?? string.Empty).FontSize(11);
            });
            col.Item().PaddingTop(22).Text("WORK PERFORMED / NOTES").FontColor("#616161").SemiBold();
            // The empty text inside a bordered box with MinHeight 105 leaves blank space for
            // handwritten notes.
            col.Item().Border(1).BorderColor("#bdbdbd").Padding(6).MinHeight(105).Text("");
            col.Item().PaddingTop(10).Text("Parts used: ______________________________       Time spent: ________________");
            col.Item().PaddingTop(6).Text("Completed by: __________________   Date: ____________   Sign: __________________");
        });
    }

    /// <summary>
    /// Each field draws a bordered cell with a small grey label above its value, and the value goes
    /// through Dash.
    /// </summary>
    private static void Field(IContainer container, string label, string? value) {
        container.Border(1).BorderColor("#bdbdbd").Padding(5).Column(col => {
            col.Item().Text(label).FontSize(8).FontColor("#757575");
            col.Item().PaddingTop(1).Text(WoPdf.Dash(value)).FontSize(11);
        });
    }
}
