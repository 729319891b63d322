/*
 * Serves a GET "pdf" action that fetches users through the execution service and lays them out as
 * a two-column table of user name and first name on A4 pages with a page-number footer. The PDF is
 * written to a uniquely named temp file, copied into memory and returned as a stream. The temp
 * file is opened with DeleteOnClose, so it is removed once the copy finishes.
 */
using MESF.Core.API.Models;
using MESF.Core.API.Services;
using Microsoft.AspNetCore.Mvc;
using QuestPDF.Fluent;

namespace MES.Framework.API.Controllers {
    public class TestController : Controller {
        private IExecutionService _executionService;
        public TestController(IExecutionService executionService){
            _executionService = executionService;
        }

        [HttpGet("pdf")]
        public async Task<IActionResult> TestPdf() {
            // Runs "SEC.GetUsers" without a user context; each row of the result is a dictionary
            // of column name to value.
            var response = _executionService.ExecuteWithoutUser(new ExecuteRequest {
                Method = "SEC.GetUsers",
            });

            // Only the first result table is read.
            var users = response.Tables?.First();
            // A GUID file name keeps concurrent requests from clashing in the shared temp folder.
            var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");

            QuestPDF.Fluent.Document.Create(container => {
                container.Page(page => {
                    page.Size(QuestPDF.Helpers.PageSizes.A4);
                    page.Margin(2, QuestPDF.Infrastructure.Unit.Centimetre);
                    page.PageColor(QuestPDF.Helpers.Colors.White);
                    // Table cells inherit this 20-point default text size.
                    page.DefaultTextStyle(x => x.FontSize(20));
                    page.Header().Text("Users!").SemiBold().FontSize(36).FontColor("#2196f3");
                    page.Content()
                        .PaddingVertical(1, QuestPDF.Infrastructure.Unit.Centimetre)
                        .Column(x => {

                            x.Spacing(20);
                            x.Item().Table(table => {
                                table.ColumnsDefinition(columns => {
                                    columns.RelativeColumn();
                                    columns.RelativeColumn();
                                });
                                // QuestPDF numbers table rows and columns from 1, so data row 0
                                // goes to table row 1.
                                for(int i = 0; i < users.Rows.Count; ++i) {
                                    // Column 1 shows UserName; if the key is missing or its value
                                    // is null, the cell is empty.
                                    table.Cell().Row((uint)i + 1).Column(1).Element(container => {
                                        return container.Border(1)
                                        .Background("#eeeeee")
                                        .ShowOnce()
                                        .MinWidth(50)
                                        .MinHeight(50)
                                        .AlignCenter()
                                        .AlignMiddle();
                                    }).Text(users.Rows[i].ContainsKey("UserName") ? users.Rows[i]["UserName"]?.ToString() ?? "" : "");
                                    // Column 2 shows FirstName with the same fallback to an empty
                                    // cell.
                                    table.Cell().Row((uint)i+1).Column(2).Element(container => {
                                        return container.Border(1)
                                        .Background("#eeeeee")
                                        .ShowOnce()
                                        .MinWidth(50)
                                        .MinHeight(50)
                                        .AlignCenter()
                                        .AlignMiddle();
                                    }).Text(users.Rows[i].ContainsKey("FirstName") ? users.Rows[i]["FirstName"]?.ToString() ?? "" : "");
                                }
                            });
                        });

                    // The footer reads "Page N", with N filled in from the current page number.
                    page.Footer()
                        .AlignCenter()
                        .Text(txt => {
                            txt.Span("Page ");
                            txt.CurrentPageNumber();
                        });
                });
            })
            .GeneratePdf(fileName);

            // The memory stream is not disposed here because FileStreamResult writes it to the
            // response and disposes it afterwards.
            MemoryStream memoryStream = new MemoryStream();
            // DeleteOnClose removes the temp file when this using block disposes the stream.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose)) {
                await fileStream.CopyToAsync(memoryStream);
            }
            // The stream is rewound so the response starts at the first byte; otherwise the
            // response would be sent empty.
            memoryStream.Position = 0;
            return new FileStreamResult(memoryStream, "application/pdf");
        }
    }
}
