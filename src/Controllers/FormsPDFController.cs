/*
 * Serves a GET endpoint that turns one stored form instance into a PDF inspection sheet. It runs
 * the FORMS.GetFormInstanceToPdf call through the injected execution service. The first result
 * table supplies question rows and the second supplies option column labels, and each question row
 * is copied into a FormInstance of strings. Kept rows are grouped by section name and laid out
 * with QuestPDF as one table per section, framed by a header, optional comments and closing text
 * chosen by the first row's layout code. The finished PDF is returned from a memory stream, or
 * NotFound when no usable rows come back.
 */
using Microsoft.AspNetCore.Mvc;
using MESF.Core.API.Services;
using MESF.Core.API.Models;
using System.IO;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MES.Framework.API.Controllers
{
    /// <summary>
    /// Holds no state besides the execution service, so each request builds its data and document
    /// from scratch.
    /// </summary>
    public class FormsPDFController : Controller
    {
        private IExecutionService _executionService;

        /// <summary>
        /// The execution service comes in through constructor injection, and the controller only
        /// calls ExecuteWithoutUser on it.
        /// </summary>
        public FormsPDFController(IExecutionService executionService)
        {
            _executionService = executionService;
        }

        /// <summary>
        /// Attribute route: a request to pdf/42 binds 42 to formInstanceId, which is passed
        /// unchanged as the single FormInstanceId parameter of the stored call.
        /// </summary>
        [HttpGet("pdf/{formInstanceId}")]
        public async Task<IActionResult> FormInstancePdf(int formInstanceId)
        {
            // The call is made synchronously and without user context; its Tables list is read
            // positionally, with question rows first and option labels second.
            ExecuteResponse getFormInstanceExecute = _executionService.ExecuteWithoutUser(
                new ExecuteRequest()
                {
                    Method = "FORMS.GetFormInstanceToPdf",
                    Parameters = new List<Parameter>(){
                        new Parameter()
                        {
                            Name = "FormInstanceId",
                            Value = formInstanceId
                        }
                    }
                }
            );

            // Working state filled by the parsing loops and read later by the document lambdas:
            // question rows to print, option labels in table order, and the first non-empty
            // instance-wide comment.
            List<FormInstance> instances = new List<FormInstance>();
            List<string> optionTextList = new List<string>();
            string formInstanceComments = string.Empty;

            if (getFormInstanceExecute.Tables != null && getFormInstanceExecute.Tables.Count > 0)
            {
                var questionTable = getFormInstanceExecute.Tables.First();
                // Option labels come from the second table in row order. The T layout header later
                // reads positions 0, 1 and 2 of this list as the headings over the Acceptable,
                // Defective and NA columns.
                var optionTable = getFormInstanceExecute.Tables[1];

                if (optionTable != null)
                {
                    foreach (var row in optionTable.Rows)
                    {
                        if (row != null)
                        {
                            // A missing column leaves optionText null, so the label becomes an
                            // empty string instead of being skipped, which keeps later labels at
                            // their positions.
                            row.TryGetValue("OptionText", out var optionText);
                            string OptionText = optionText?.ToString() ?? string.Empty;
                            optionTextList.Add(OptionText);
                        }
                    }
                }

                if (questionTable != null)
                {
                    foreach (var row in questionTable.Rows)
                    {
                        if (row != null)
                        {
                            // Each column is read by name, and an absent column or a null value
                            // becomes an empty string in the conversions below, so FormInstance
                            // gets no null values from this path.
                            row.TryGetValue("QuestionText", out var questionText);
                            row.TryGetValue("ProductionDate", out var productionDate);
                            row.TryGetValue("Shift", out var shift);
                            row.TryGetValue("Crew", out var crew);
                            row.TryGetValue("SectionName", out var sectionName);
                            row.TryGetValue("AssetName", out var assetName);
                            row.TryGetValue("SectionTitle", out var sectionTitle);
                            row.TryGetValue("LayoutParameters", out var layoutParams);
                            row.TryGetValue("Acceptable", out var acceptable);
                            row.TryGetValue("Defective", out var defective);
                            row.TryGetValue("NA", out var na);
                            row.TryGetValue("LayoutCode", out var layoutcode);
                            row.TryGetValue("Comments", out var comments);
                            row.TryGetValue("FormInstanceComments", out var instanceComments);

                            string QuestionText = questionText?.ToString() ?? string.Empty;
                            string ProductionDate = productionDate?.ToString() ?? string.Empty;
                            string Shift = shift?.ToString() ?? string.Empty;
                            string Crew = crew?.ToString() ?? string.Empty;
                            string SectionName = sectionName?.ToString() ?? string.Empty;
                            string AssetName = assetName?.ToString() ?? string.Empty;
                            string SectionTitle = sectionTitle?.ToString() ?? string.Empty;
                            string LayoutParameters = layoutParams?.ToString() ?? string.Empty;
                            string Acceptable = acceptable?.ToString() ?? string.Empty;
                            string Defective = defective?.ToString() ?? string.Empty;
                            string NA = na?.ToString() ?? string.Empty;
                            string LayoutCode = layoutcode?.ToString() ?? string.Empty;
                            string Comments = comments?.ToString() ?? string.Empty;
                            string FormInstanceComments = instanceComments?.ToString() ?? string.Empty;

                            // Keeps the first non-empty FormInstanceComments seen across rows, and
                            // later rows cannot overwrite it. For example, rows carrying "", "Oil
                            // low" and "Ok" leave "Oil low".
                            if (string.IsNullOrEmpty(formInstanceComments))
                            {
                                formInstanceComments = FormInstanceComments;
                            }

                            var instance = new FormInstance
                            {
                                QuestionText = QuestionText,
                                ProductionDate = ProductionDate,
                                Shift = Shift,
                                Crew = Crew,
                                SectionName = SectionName,
                                AssetName = AssetName,
                                SectionTitle = SectionTitle,
                                LayoutParameters = LayoutParameters,
                                Acceptable = Acceptable,
                                Defective = Defective,
                                NA = NA,
                                LayoutCode = LayoutCode,
                                Comments = Comments,
                                FormInstanceComments = FormInstanceComments
                            };
                            // Rows whose section name is exactly "-" are dropped, so they neither
                            // print nor count toward the empty check below, though they may
                            // already have supplied formInstanceComments above.
                            if (SectionName != "-"){
                                instances.Add(instance);
                            }
                        }
                    }
                }
            }

            // Covers a call that returned no tables as well as one where every row was null or
            // filtered out.
            if (instances.Count == 0)
            {
                return NotFound();
            }

            // Asset name, date, shift, crew and layout code for the whole document come from the
            // first kept row only; these values on later rows are not shown.
            var firstInstance = instances[0];
            string layout = firstInstance.LayoutCode;

            // GroupBy keeps groups in the order each section name first appears and keeps rows in
            // source order within a group, so the PDF follows the query's row order. Groups with a
            // blank or whitespace name get no table, though their rows still count for the checks
            // above.
            var groupedBySection = instances
                .GroupBy(i => i.SectionName)
                .Where(g => !string.IsNullOrWhiteSpace(g.Key));

            // Document.Create only describes the layout. The lambdas run when GeneratePdf is
            // called below, which is also when the lazy groupedBySection query is enumerated.
            var template = Document.Create(container =>
            {
                container.Page(page =>
                {
                    // Document Styling
                    page.Size(PageSizes.A4);
                    // A4 page with a 5 mm margin; header, content and footer share the rest, and
                    // QuestPDF repeats the header and footer on every page.
                    page.Margin(5, Unit.Millimetre);
                    page.PageColor(Colors.White);
                    page.DefaultTextStyle(x => x.FontSize(10));

                    // HEADER (ASSET NAME)
                    page.Header()
                        .AlignCenter()
                        .Text($"{firstInstance.AssetName}")
                        .FontSize(16)
                        .SemiBold()
                        .FontColor(Colors.Black);

                    // PAGE CONTENT
                    page.Content()
                    .PaddingVertical(5, Unit.Millimetre)
                    .Column(x =>
                    {
                        // Three points of space between each item of the main column.
                        x.Spacing(3);


                        // Boxed line with date, shift and crew, separated by runs of spaces.
                        x.Item().Border(1).BorderColor("#bdbdbd").Padding(5).Column(col =>
                        {
                            col.Item().AlignCenter()
                                .Text($"Date: {firstInstance.ProductionDate}    Shift: {firstInstance.Shift}    Crew: {firstInstance.Crew}")
                                .FontSize(12)
                                .SemiBold()
                                .FontColor(Colors.Black);
                        });


                        // An empty text item acts as a blank spacer line, and the same idiom
                        // recurs below.
                        x.Item().Text("");




                        // The comments box is drawn only when some row carried a non-blank
                        // instance comment.
                        if (!string.IsNullOrWhiteSpace(formInstanceComments))
                        {
                            x.Item().Border(1).BorderColor("#bdbdbd").Padding(5).Column(col =>
                            {
                                col.Item().AlignLeft()
                                    .Text("Comments:")
                                    .SemiBold();

                                col.Item().AlignLeft()
                                    .Text($"{formInstanceComments}");
                            });
                            x.Item().Text("");

                        };

                        // Layout "D" prints a fixed two-box instruction banner before the section
                        // tables; layout "T" has no banner.
                        if (layout == "D")
                        {
                            x.Item().Border(1).BorderColor("#bdbdbd").Column(col =>
                            {
                                col.Item().AlignCenter()
                                    .Text("THE FOLLOWING ITEMS SHALL BE CHECKED. OTHER ITEMS MAY APPLY.");
                                col.Item().AlignCenter().Text("OPERATOR'S CONDITION CODE : A = ACCEPTABLE | D = DEFECTIVE").Bold();
                            });

                            x.Item().Border(1).BorderColor("#bdbdbd").Column(col =>
                            {
                                col.Item().AlignCenter()
                                    .Text("ANY ITEM MARKED [ D ] SHALL BE REPORTED TO YOUR SUPERVISOR IMMEDIATELY.");
                                col.Item().AlignCenter().Text("DO NOT RUN GOLF CART WITHOUT MANAGEMENT APPROVAL").Bold().Underline();
                            });
                        }



                        if (instances != null)
                        {
                            // Iterate through each section group
                            foreach (var sectionGroup in groupedBySection)
                            {
                                string sectionName = sectionGroup.Key;
                                // The section title is taken from the group's first row, and
                                // titles on other rows of the group are not shown.
                                var firstInSection = sectionGroup.First();
                                string sectionTitle = firstInSection.SectionTitle;

                                x.Item().Table(table =>
                                {
                                    // Column definitions
                                    table.ColumnsDefinition(columns =>
                                    {
                                        // Relative widths split the table width in proportion. For
                                        // "T" the weights total 12, so the question column gets
                                        // 5/12 and Acceptable 1/12. For "D" they total 15, so the
                                        // question column gets a third.
                                        if (layout == "T")
                                        {
                                            columns.RelativeColumn(5); // Question column (wider)
                                            columns.RelativeColumn(1); // Acceptable
                                            columns.RelativeColumn(2); // Defective
                                            columns.RelativeColumn(2); // NA
                                            columns.RelativeColumn(2); // Comments
                                        }
                                        if (layout == "D")
                                        {
                                            columns.RelativeColumn(5);
                                            columns.RelativeColumn(3);
                                            columns.RelativeColumn(3);
                                            columns.RelativeColumn(4);
                                        }
                                    });

                                    // Header rows
                                    table.Header(header =>
                                    {
                                        // For "T" the header fills two rows of the five-column
                                        // grid. The section name plus one empty cell spanning four
                                        // columns make the first row, then the title, three option
                                        // labels and Comments make the second. Any other cell
                                        // count would shift every later label into the wrong
                                        // column.
                                        if (layout == "T")
                                        {
                                            // Group Title + Option Headers
                                            header.Cell().Element(HeaderCellStyle).AlignCenter().Text(sectionName);
                                            header.Cell().ColumnSpan(4).Element(HeaderCellStyle).Text(""); // Merged
                                            header.Cell().Element(HeaderCellStyle).AlignCenter().Text(sectionTitle);
                                            // Labels are taken by position, so the first three
                                            // rows of the option table define these three
                                            // headings.
                                            header.Cell().Element(HeaderCellStyle).Text(optionTextList[0]);
                                            header.Cell().Element(HeaderCellStyle).Text(optionTextList[1]);
                                            header.Cell().Element(HeaderCellStyle).Text(optionTextList[2]);
                                            header.Cell().Element(HeaderCellStyle).Text("Comments");
                                        }
                                        if (layout == "D")
                                        {
                                            // For "D" the header is a single row of fixed labels,
                                            // with the question column headed Hour Meter Reading.
                                            header.Cell().Element(HeaderCellStyle).ExtendHorizontal().AlignCenter().Text("Hour Meter Reading");
                                            header.Cell().Element(HeaderCellStyle).ExtendHorizontal().AlignCenter().Text("Acceptable");
                                            header.Cell().Element(HeaderCellStyle).ExtendHorizontal().AlignCenter().Text("Defective");
                                            header.Cell().Element(HeaderCellStyle).ExtendHorizontal().AlignCenter().Text("Notes");
                                        }
                                    });

                                    // Data rows
                                    uint i = 1;
                                    // Body cells are placed explicitly by row and column, and the
                                    // header rows are counted separately, so i starts at 1. It
                                    // advances once per question, giving each question its own
                                    // row.
                                    foreach (var section in sectionGroup)
                                    {
                                        table.Cell().Row(i).Column(1).Element(BodyCellStyle).Text(section.QuestionText);

                                        // Only the exact string "1" prints an X. Any other value,
                                        // including an empty string, leaves the cell blank.
                                        string acceptable = (section.Acceptable == "1") ? "X" : "";
                                        table.Cell().Row(i).Column(2).Element(BodyCellStyle).Text(acceptable);

                                        string defective = (section.Defective == "1") ? "X" : "";
                                        table.Cell().Row(i).Column(3).Element(BodyCellStyle).Text(defective);

                                        // Show NA only for Layout "T"
                                        if (layout == "T")
                                        {
                                            // In "T" the NA mark goes in column 4 and comments in
                                            // column 5, matching the five column definitions.
                                            string na = (section.NA == "1") ? "X" : "";
                                            table.Cell().Row(i).Column(4).Element(BodyCellStyle).Text(na);
                                            table.Cell().Row(i).Column(5).Element(BodyCellStyle).Text(section.Comments);
                                        }
                                        else if (layout == "D")
                                        {
                                            // In "D" there is no NA column, so comments move into
                                            // column 4.
                                            table.Cell().Row(i).Column(4).Element(BodyCellStyle).Text(section.Comments);
                                        }

                                        i++;
                                    }

                                    // Adds a spacer to the outer column, so a blank line follows
                                    // each section table.
                                    x.Item().Text("");
                                });
                            } // End loop for each section group
                        }

                        x.Item().Text("");


                        // Closing text depends on layout. "T" adds a rule plus attachment and
                        // signature lines, "D" adds return instructions and signature lines, and
                        // any other layout code gets no closing text.
                        if (layout == "T")
                        {
                            // This bordered item has no content of its own; its top border draws a
                            // horizontal rule above the signature block.
                            x.Item()
                                .BorderTop(1).BorderColor("#9e9e9e") // Darker border
                                .Padding(1);

                            // Footer column: text with the signature lines
                            x.Item().Padding(5).Column(col =>
                            {
                                col.Item().AlignLeft().Text("List Attachment : ____________________________________________________________________(J -Hooks, Spreader bars, Magnets etc.)").Bold();
                                col.Item().Text("");
                                col.Item().AlignLeft().Text("Certified Operator Signature : __________________________________ Supervisor Signature : ______________________________________").Bold();
                                col.Item().Text("");
                                col.Item().AlignLeft().Text("All inspections shall be forwarded to CRANE CREW mailbox. Repaired by/Date: _________________________________________").Bold();
                            });

                        }
                        if (layout == "D")
                        {
                            x.Item().Column(col =>
                            {
                                col.Item().AlignCenter().Text($"AFTER CHECKING ALL ITEMS ABOVE, SIGN AND RETURN TO YOUR SUPERVISOR");
                                col.Item().AlignCenter().Text($"OPERATORS SIGNATURE :_____________ SUPERVISORS SIGNATURE :______________");
                                col.Item().AlignCenter().Text($"ANY OIL LEAKS ARE TO BE REPORTED TO SUPERVISOR IMMEDIATELY");
                                col.Item().AlignCenter().Text($"ALL INSPECTIONS MUST BE TURNED IN TO TRUCK SHOP").Bold().Underline();

                                col.Item().Text($"");
                                col.Item().AlignLeft().Text($"Repaired by/Date:_____________________________________________").Bold();
                                col.Item().AlignLeft().Text($"___________________________ DID NOT USE").Bold();
                            });
                        }
                    });



                    // FOOTER (PAGE NUMBER ONLY)
                    page.Footer()
                        .AlignCenter()
                        .Text(x =>
                        {
                            // QuestPDF fills in the number for each page, so the footer reads Page
                            // 1, Page 2 and so on.
                            x.Span("Page ");
                            x.CurrentPageNumber();
                        });
                });
            });

            // Return PDF file
            var memoryStream = new MemoryStream();
            // The whole document is laid out and written into memory before any response is sent.
            template.GeneratePdf(memoryStream);
            // Rewinds the stream so the result reads the PDF from its first byte; left at the end,
            // the response body would be empty. The FileStreamResult takes over the stream and
            // disposes it after writing.
            memoryStream.Position = 0;

            return new FileStreamResult(memoryStream, "application/pdf");
        }

        /// <summary>
        /// Flat holder for one question row with every column converted to a string. Check marks
        /// are compared as text, so Acceptable, Defective and NA must equal "1" to print an X.
        /// </summary>
        public class FormInstance
        {
            public string QuestionText { get; set; }
            public string ProductionDate { get; set; }
            public string Shift { get; set; }
            public string Crew { get; set; }
            public string SectionName { get; set; }
            public string AssetName { get; set; }
            public string SectionTitle { get; set; }
            public string LayoutParameters { get; set; }
            public string Acceptable { get; set; }
            public string Defective { get; set; }
            public string NA { get; set; }
            public string LayoutCode { get; set; }
            public string Comments { get; set; }
            public string FormInstanceComments { get; set; }
        }
        /// <summary>
        /// Cell styling: grey border, the given background, 5 points of vertical and 10 of
        /// horizontal padding, with content centred both ways.
        /// </summary>
        internal static IContainer HeaderBlock(IContainer container, string backgroundColor)
        {
            return container
                .Border(1)
                .BorderColor("#bdbdbd")
                .Background(backgroundColor)
                .PaddingVertical(5)
                .PaddingHorizontal(10)
                .AlignCenter()
                .AlignMiddle();
        }

        /// <summary>
        /// Body cells get the same chain of border, padding and centring with their own background
        /// colour.
        /// </summary>
        internal static IContainer BodyBlock(IContainer container, string backgroundColor)
        {
            return container
                .Border(1)
                .BorderColor("#bdbdbd")
                .Background(backgroundColor)
                .PaddingVertical(5)
                .PaddingHorizontal(10)
                .AlignCenter()
                .AlignMiddle();
        }


        /// <summary>
        /// Element callbacks used by the section tables: header cells on light grey, body cells on
        /// white.
        /// </summary>
        internal static IContainer HeaderCellStyle(IContainer container) => HeaderBlock(container, "#eeeeee");
        internal static IContainer BodyCellStyle(IContainer container) => BodyBlock(container, Colors.White);
    }
}
