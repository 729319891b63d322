/*
 * Integration tests that run the API in-process through WebApplicationFactory, seed rows straight
 * into the database with MySqlConnector, then request PDF endpoints and read the returned bytes
 * back as text with PdfPig. Every seed goes through Insert; Asset, WorkOrder and FormInstance
 * build on it and return the new ids that the tests put into URLs. Get checks the content type and
 * turns the PDF into one space-joined word string per page for the assertions to search. A random
 * tag in the names lets each test find its own rows among others already stored. The last test
 * skips HTTP and renders the list builder directly with QuestPDF.
 */
using MES.Framework.API.Components;
using MES.Framework.API.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using QuestPDF.Fluent;
using UglyToad.PdfPig;
using Xunit;

namespace MES.Framework.API.Tests;

/// Runs the API as Program.cs joins it, against the MariaDB that db/start loads, on rows each test inserts.
public class PdfEndpointTests : IClassFixture<WebApplicationFactory<Program>> {
    private readonly WebApplicationFactory<Program> _api;
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own tag: the first
    /// eight hex characters of a dash-free GUID.
    /// </summary>
    private readonly string _tag = Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Local date as month-day-year, the form the work-order endpoints are expected to put into the
    /// Content-Disposition file name.
    /// </summary>
    private static string Today => DateTime.Now.ToString("MM-dd-yyyy");

    public PdfEndpointTests(WebApplicationFactory<Program> api) {
        _api = api;
    }

    private long Insert(string sql, params object?[] values) {
        using var connection = new MySqlConnection(_api.Services.GetRequiredService<IConfiguration>().GetConnectionString("MES"));
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++) {
            command.Parameters.AddWithValue("@p" + i, values[i]);
        }
        command.ExecuteNonQuery();
        return command.LastInsertedId;
    }

    /// <summary>
    /// With no parentId the asset is a root; passing another asset's id nests it under that asset,
    /// as the task-list test does for a mill under a plant.
    /// </summary>
    private long Asset(string name, long? parentId = null) =>
        Insert("INSERT INTO MMS.Assets (ParentAssetId, AssetName) VALUES (@p0, @p1)", parentId, name);

    /// <summary>
    /// Every order gets the title "Fix " plus its name, type PM, craft Mechanical and 1.5 down
    /// hours, which the PDFs are expected to print as 1.50. Status defaults to O, and the down day
    /// and asset default to null.
    /// </summary>
    private long WorkOrder(string name, string status = "O", string? downDay = null, long? assetId = null) =>
        Insert("INSERT INTO MMS.WorkOrders (WorkOrderName, Title, AssetId, TypeCode, CraftName, DownHours, DownDayCode, WorkOrderStatusCode) " +
            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", name, "Fix " + name, assetId, "PM", "Mechanical", 1.5m, downDay, status);

    /// A form instance of the layout, answered question by question; returns its id.
    private long FormInstance(string layout, params (string Section, string Question, int Acceptable, int Defective, int NA)[] answers) {
        // Each form gets three options with sort orders 0, 1 and 2: Good, Bad and Skip. The T
        // layout is expected to use them as column headers.
        var formId = Insert("INSERT INTO FORMS.Forms (FormName, LayoutCode) VALUES (@p0, @p1)", "Form " + _tag, layout);
        foreach (var (option, order) in new[] { "Good", "Bad", "Skip" }.Select((option, order) => (option, order))) {
            Insert("INSERT INTO FORMS.FormOptions (FormId, SortOrder, OptionText) VALUES (@p0, @p1, @p2)", formId, order, option);
        }
        // The instance is tied to a new tagged crane asset, production date 1 December 2026, shift
        // 2 and crew B. The crane-layout test expects these in the header, with the date as
        // 12/01/2026.
        var instanceId = Insert("INSERT INTO FORMS.FormInstances (FormId, AssetId, ProductionDate, Shift, Crew) VALUES (@p0, @p1, @p2, @p3, @p4)",
            formId, Asset("Crane " + _tag), new DateTime(2026, 12, 1), "2", "B");
        // Maps a section name to its id so answers in the same section share one row. A new
        // section's sort order is the count before it is added, so sections sort in order of first
        // appearance.
        var sections = new Dictionary<string, long>();
        foreach (var answer in answers) {
            if (!sections.TryGetValue(answer.Section, out var sectionId)) {
                sections[answer.Section] = sectionId = Insert("INSERT INTO FORMS.FormSections (FormId, SortOrder, SectionName, SectionTitle) VALUES (@p0, @p1, @p2, @p3)",
                    formId, sections.Count, answer.Section, "Item");
            }
            // The question's sort order is the answer's position in the whole array, not within
            // its section. For example, the third answer gets 2 even when it opens a new section.
            var questionId = Insert("INSERT INTO FORMS.FormQuestions (SectionId, SortOrder, QuestionText) VALUES (@p0, @p1, @p2)", sectionId, Array.IndexOf(answers, answer), answer.Question);
            Insert("INSERT INTO FORMS.FormAnswers (FormInstanceId, QuestionId, Acceptable, Defective, NA) VALUES (@p0, @p1, @p2, @p3, @p4)",
                instanceId, questionId, answer.Acceptable, answer.Defective, answer.NA);
        }
        return instanceId;
    }

    /// The words of each page, joined by single spaces.
    private static List<string> Pages(byte[] pdf) {
        using var document = PdfDocument.Open(pdf);
        // The words are joined with single spaces so an assertion can match a phrase that spans
        // table cells, such as "Hook latch X".
        return document.GetPages().Select(page => string.Join(" ", page.GetWords().Select(word => word.Text))).ToList();
    }

    private async Task<(HttpResponseMessage Response, List<string> Pages)> Get(string url) {
        var response = await _api.CreateClient().GetAsync(url);
        // The content type is checked before parsing, so a non-PDF response fails here and not
        // inside PdfPig.
        Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
        return (response, Pages(await response.Content.ReadAsByteArrayAsync()));
    }

    /// <summary>
    /// Single throws if the header is missing or appears more than once.
    /// </summary>
    private static string FileName(HttpResponseMessage response) => response.Content.Headers.GetValues("Content-Disposition").Single();

    [Fact]
    public async Task UsersPdf_lists_the_users() {
        Insert("INSERT INTO SEC.Users (UserName, FirstName) VALUES (@p0, @p1)", "user" + _tag, "First" + _tag);
        var (_, pages) = await Get("/pdf");
        Assert.Contains($"user{_tag} First{_tag}", string.Join(" ", pages));
    }

    [Fact]
    public async Task FormPdf_prints_the_crane_layout_and_leaves_out_the_section_named_dash() {
        // Hook latch is acceptable and wire rope defective, so each gets an X under Good and Bad
        // respectively. The section named "-" is expected to be left out.
        var id = FormInstance("T", ("Hoist", "Hook latch", 1, 0, 0), ("Hoist", "Wire rope", 0, 1, 0), ("-", "Hidden question", 0, 0, 1));
        var (_, pages) = await Get($"/pdf/{id}");
        var text = string.Join(" ", pages);
        Assert.Contains($"Crane {_tag} Date: 12/01/2026 Shift: 2 Crew: B", text);
        Assert.Contains("Hoist Item Good Bad Skip Comments Hook latch X Wire rope X", text);
        Assert.DoesNotContain("Hidden question", text);
        // Hour Meter Reading belongs to the D layout, so its absence shows the T layout was
        // chosen.
        Assert.DoesNotContain("Hour Meter Reading", text);
    }

    [Fact]
    public async Task FormPdf_prints_the_daily_check_layout() {
        var id = FormInstance("D", ("Cart", "Tires", 0, 1, 0));
        var (_, pages) = await Get($"/pdf/{id}");
        var text = string.Join(" ", pages);
        Assert.Contains("Hour Meter Reading Acceptable Defective Notes Tires X", text);
        Assert.Contains("ALL INSPECTIONS MUST BE TURNED IN TO TRUCK SHOP", text);
        // The daily layout is expected to use Acceptable and Defective headings rather than the
        // form's options, so Good must not appear.
        Assert.DoesNotContain("Good", text);
    }

    [Fact]
    public async Task FormPdf_is_not_found_for_a_form_without_rows() {
        // A form whose only section is "-" has nothing to print and is expected to return 404, the
        // same as an unknown id.
        var onlyHidden = FormInstance("T", ("-", "Hidden question", 1, 0, 0));
        Assert.Equal(404, (int)(await _api.CreateClient().GetAsync($"/pdf/{onlyHidden}")).StatusCode);
        Assert.Equal(404, (int)(await _api.CreateClient().GetAsync("/pdf/999999999")).StatusCode);
    }

    [Fact]
    public async Task WorkOrderPdf_prints_a_page_per_order_with_its_status_and_down_day() {
        // The three orders are a closed one with down day D, an open one with N, and a default
        // open one with no down day. They are expected to read "Any down day", "Next down day" and
        // "Not required".
        var ids = new[] { WorkOrder("C" + _tag, "C", "D"), WorkOrder("N" + _tag, "O", "N"), WorkOrder("X" + _tag) };
        var (response, pages) = await Get($"/api/work-orders/pdf?ids={string.Join(",", ids)}");
        Assert.Equal($"inline; filename=\"work-orders {Today}.pdf\"", FileName(response));
        // One page per id, in the order the ids were given.
        Assert.Equal(3, pages.Count);
        Assert.Contains($"WORK ORDER: C{_tag} CLOSED Title Fix C{_tag}", pages[0]);
        Assert.Contains("1.50 Any down day", pages[0]);
        Assert.Contains($"WORK ORDER: N{_tag} OPEN", pages[1]);
        Assert.Contains("1.50 Next down day", pages[1]);
        Assert.Contains("1.50 Not required", pages[2]);
    }

    [Fact]
    public async Task WorkOrderPdf_of_one_order_is_named_after_it() {
        // With a single id, the file name uses the order's name and the date instead of
        // "work-orders".
        var (response, _) = await Get($"/api/work-orders/pdf?ids={WorkOrder("One" + _tag)}");
        Assert.Equal($"inline; filename=\"One{_tag} {Today}.pdf\"", FileName(response));
    }

    [Fact]
    public async Task TaskList_prints_the_orders_under_the_section_of_the_area() {
        // The area Mill is a child of Plant. Order A sits on that area, while order B has no asset
        // and is expected to print "-".
        var area = Asset("Mill" + _tag, Asset("Plant" + _tag));
        var ids = new[] { WorkOrder("A" + _tag, assetId: area), WorkOrder("B" + _tag) };
        var (response, pages) = await Get($"/api/work-orders/pdf-list?ids={string.Join(",", ids)}&title=Night shift&areaId={area}");
        Assert.Equal($"inline; filename=\"Night shift {Today}.pdf\"", FileName(response));
        var text = string.Join(" ", pages);
        // The title appears in capitals, and the count is worded "2 orders" here but "1 order" for
        // one.
        Assert.Contains($"Section: Mill{_tag} NIGHT SHIFT 2 orders", text);
        Assert.Contains($"A{_tag} Mill{_tag} Fix A{_tag} Mechanical PM 1.50", text);
        Assert.Contains($"B{_tag} - Fix B{_tag} Mechanical PM 1.50", text);
    }

    [Fact]
    public async Task TaskList_without_title_or_area_takes_the_defaults_and_the_route_file_name() {
        // The route segment mine.pdf becomes the file name as given, with no date added. With no
        // title the heading is TASK LIST, and with no area the section is "-".
        var (response, pages) = await Get($"/api/work-orders/pdf-list/mine.pdf?ids={WorkOrder("M" + _tag)}");
        Assert.Equal("inline; filename=\"mine.pdf\"", FileName(response));
        Assert.Contains("Section: - TASK LIST 1 order", pages[0]);
    }

    [Fact]
    public void TaskList_leaves_every_zero_down_hours_blank() {
        // Down hours are strings. "0.000" and "00" are expected to print blank like any zero,
        // while "2.5" prints unchanged.
        var orders = new[] { "0.000", "00", "2.5" }.Select(hours => new WorkOrderPdfRow { WorkOrderName = "WO-" + hours, DownHours = hours }).ToList();
        using var stream = new MemoryStream();
        // Build takes the rows, title, section and date text, and is rendered straight to memory
        // without the API.
        WorkOrderListPdfService.Build(orders, "Down", "Shop", "today").GeneratePdf(stream);
        var text = Pages(stream.ToArray())[0];
        Assert.Contains("WO-0.000 - - - WO-00 - - - WO-2.5 - - - 2.5", text);
    }
}
