/*
 * Draws the header band of a printed task list. The left side shows a fixed caption and the list
 * title in upper case, and the right side shows the print date and section name in a 180-point
 * column. An order count sits right-aligned below them. All four values are captured in the
 * constructor and read only when Compose runs.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components;

public class WorkOrderListHeaderComponent : IComponent {
    private readonly string _listTitle;
    private readonly string _sectionName;
    private readonly int _orderCount;
    private readonly string _printedOn;

    public WorkOrderListHeaderComponent(string listTitle, string sectionName, int orderCount, string printedOn) {
        _listTitle = listTitle;
        _sectionName = sectionName;
        _orderCount = orderCount;
        _printedOn = printedOn;
    }

    public void Compose(IContainer container) {
        container
        .BorderBottom(2).BorderColor("#757575").PaddingBottom(5)
        .Column(col => {
            col.Item().Row(row => {
                row.RelativeItem().Column(c => {
                    c.Item().Text("DORVATOR CMMS  -  TASK LIST").FontSize(9).FontColor("#757575");
                    // The title must not be null because it is upper-cased with invariant-culture
                    // rules.
                    c.Item().Text(_listTitle.ToUpperInvariant()).FontSize(16).SemiBold();
                });
                row.ConstantItem(180).AlignRight().Column(c => {
                    c.Item().AlignRight().Text("Printed " + _printedOn).FontSize(9).FontColor("#757575");
                    // An empty section name prints as "Section: -".
                    c.Item().AlignRight().Text("Section: " + WoPdf.Dash(_sectionName)).FontSize(11).SemiBold();
                });
            });
            // Only a count of exactly 1 uses the singular, so 1 gives "1 order" and 0 gives "0
            // orders".
            col.Item().PaddingTop(2).AlignRight().Text(_orderCount + (_orderCount == 1 ? " order" : " orders"))
                .FontSize(9).FontColor("#616161");
        });
    }
}
