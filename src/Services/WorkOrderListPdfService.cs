/*
 * Builds a landscape A4 document for a whole list of work orders from one page setup, returned
 * unrendered until a caller generates the PDF. Every page gets the list header, whose count is the
 * full list's count, then the list component and a centred page-number footer.
 */
using MES.Framework.API.Components;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services;

public static class WorkOrderListPdfService {
    /// The landscape task list; a long list goes on over several pages, each with the list's header.
    public static IDocument Build(IReadOnlyList<WorkOrderPdfRow> workOrders, string listTitle, string sectionName, string printedOn) {
        return Document.Create(container => {
            container.Page(page => {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(1, Unit.Centimetre);
                page.PageColor(Colors.White);
                page.DefaultTextStyle(x => x.FontSize(10));
                // Because this header repeats on every page, a later page still shows the total
                // number of orders and not how many appear on that page.
                page.Header().Component(new WorkOrderListHeaderComponent(listTitle, sectionName, workOrders.Count, printedOn));
                page.Content().PaddingVertical(3, Unit.Millimetre).Component(new WorkOrderListComponent(workOrders));
                page.Footer().AlignCenter().Text(x => {
                    x.Span("Page ");
                    x.CurrentPageNumber();
                });
            });
        });
    }
}
