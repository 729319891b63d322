/*
 * Builds a portrait A4 document in which each work order gets its own page setup, with that
 * order's header and body components and a centred page-number footer.
 */
using MES.Framework.API.Components;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services;

public static class WorkOrderPdfService {
    /// One A4 page per work order.
    public static IDocument Build(IReadOnlyList<WorkOrderPdfRow> workOrders) {
        return Document.Create(container => {
            // Because each order has its own page setup, every order starts on a fresh page. An
            // order that overflows continues under the same header, and an empty list adds no page
            // setup.
            foreach (var workOrder in workOrders) {
                container.Page(page => {
                    page.Size(PageSizes.A4);
                    page.Margin(1.5f, Unit.Centimetre);
                    page.PageColor(Colors.White);
                    page.DefaultTextStyle(x => x.FontSize(10));
                    page.Header().Component(new WorkOrderHeaderComponent(workOrder));
                    page.Content().PaddingVertical(5, Unit.Millimetre).Component(new WorkOrderComponent(workOrder));
                    page.Footer().AlignCenter().Text(x => {
                        x.Span("Page ");
                        x.CurrentPageNumber();
                    });
                });
            }
        });
    }
}
