/*
 * Exposes two GET endpoints under api/work-orders that load work orders from an id string and
 * render them. One uses WorkOrderPdfService for full orders and the other uses
 * WorkOrderListPdfService for a task list, each writing into an in-memory PDF that is returned
 * inline. GetOrders maps the first result table into WorkOrderPdfRow objects through GetStr. The
 * list endpoint also looks up a section name from the last segment of an area's asset path.
 * InlinePdf sets a Content-Disposition header with a sanitized file name before returning the
 * bytes.
 */
using MES.Framework.API.Components;
using MES.Framework.API.Services;
using MESF.Core.API.Models;
using MESF.Core.API.Services;
using Microsoft.AspNetCore.Mvc;
using QuestPDF.Fluent;

namespace MES.Framework.API.Controllers;

[ApiController]
[Route("api/work-orders")]
public class WorkOrdersPDFController : Controller {
    private readonly IExecutionService _executionService;

    public WorkOrdersPDFController(IExecutionService executionService) {
        _executionService = executionService;
    }

    [HttpGet("pdf")]
    public IActionResult Pdf([FromQuery] string ids) {
        var workOrders = GetOrders(ids);
        using var stream = new MemoryStream();
        // GeneratePdf writes the whole document into the stream before ToArray copies out its
        // bytes.
        WorkOrderPdfService.Build(workOrders).GeneratePdf(stream);
      // One order with a name is named after itself, for example "WO-12 MM-dd-yyyy.pdf"; anything
      // else uses "work-orders".
      return InlinePdf(stream.ToArray(), workOrders.Count == 1 && !string.IsNullOrWhiteSpace(workOrders[0].WorkOrderName) ? workOrders[0].WorkOrderName : "work-orders");
    }

    [HttpGet("pdf-list")]
    [HttpGet("pdf-list/{fileName}")]
    public IActionResult PdfList([FromQuery] string ids, [FromQuery] string title, [FromQuery] int? areaId, string? fileName = null) {
        var workOrders = GetOrders(ids);
        using var stream = new MemoryStream();
        // A blank title falls back to "Task List", which is used for both the heading and the file
        // name.
        var listTitle = string.IsNullOrWhiteSpace(title) ? "Task List" : title;
        // The print date uses the server's local time in month-first order.
        WorkOrderListPdfService.Build(workOrders, listTitle, GetSectionName(areaId), DateTime.Now.ToString("MM/dd/yyyy")).GeneratePdf(stream);
        return InlinePdf(stream.ToArray(), listTitle, fileName);
    }
    private string GetSectionName(int? areaId) {
        // A null or negative area id skips the lookup and gives no section name.
        if(areaId == null || areaId < 0){
            return string.Empty;
        }
        var response = _executionService.ExecuteWithoutUser(new ExecuteRequest { 
            Method = "MMS.GetAssetPath", 
            Parameters = new List<Parameter>() { new Parameter { Name = "AssetId", Value = areaId }} 
        });
        if (response.Tables == null || response.Tables.Count == 0) {
            return string.Empty;
        }
        foreach(var row in response.Tables.First().Rows) {
            if( row != null){
              var output = GetStr(row, "FullPath").Split('/');
              return output[output.Length-1].Trim();
            }
            
        }
        return string.Empty;
    }
    private List<WorkOrderPdfRow> GetOrders(string? ids) {
        var list = new List<WorkOrderPdfRow>();
        // Blank ids return an empty list without calling the service.
        if (string.IsNullOrWhiteSpace(ids)) {
            return list;
        }
        // The whole id string is sent as the single WorkOrderIds parameter.
        var response = _executionService.ExecuteWithoutUser(new ExecuteRequest { Method = "MMS.GetWorkOrdersForPdf", Parameters = new List<Parameter>() { new Parameter { Name = "WorkOrderIds", Value = ids } } });
        if (response.Tables != null && response.Tables.Count > 0) {
            // Null rows are skipped and row order is kept; Status reads WorkOrderStatusCode and
            // Workers reads NumberOfWorkers.
            foreach (var row in response.Tables.First().Rows)
                if (row != null) list.Add(new WorkOrderPdfRow {
                    WorkOrderName = GetStr(row, "WorkOrderName"),
                    Title = GetStr(row, "Title"),
                    AssetName = GetStr(row, "AssetName"),
                    TypeCode = GetStr(row, "TypeCode"),
                    CraftName = GetStr(row, "CraftName"),
                    DownHours = GetStr(row, "DownHours"),
                    DownDayCode = GetStr(row, "DownDayCode"),
                    Status = GetStr(row, "WorkOrderStatusCode"),
                    PlannedHours = GetStr(row, "PlannedHours"),
                    Workers = GetStr(row, "NumberOfWorkers"),
                    OpenedBy = GetStr(row, "OpenedBy"),
                    OpenTimestamp = GetStr(row, "OpenTimestamp"),
                    CloseTimestamp = GetStr(row, "CloseTimestamp"),
                    ClosedBy = GetStr(row, "ClosedBy"),
                    Comments = GetStr(row, "Comments")
                });
        }
        return list;
    }
    private IActionResult InlinePdf(byte[] bytes, string baseName, string? routeFileName = null) {
       string date = DateTime.Now.ToString("MM-dd-yyyy");
        // A route-supplied name is only sanitized, with no date or ".pdf" added; otherwise the
        // base name gets the date and ".pdf" appended.
        string filename = string.IsNullOrWhiteSpace(routeFileName) ? SafeFileName(baseName) + " " + date + ".pdf" : SafeFileName(routeFileName);
        Response.Headers["Content-Disposition"] = $"inline; filename=\"{filename}\"";
        return File(bytes, "application/pdf");
    }
    private static string SafeFileName(string value) {
        // The double quote is added to the platform's invalid characters because the name goes
        // inside a quoted header value.
        var invalid = System.IO.Path.GetInvalidFileNameChars().Concat(new[] { '"' }).ToArray();
        var result = new string(value.Where(c => !invalid.Contains(c)).ToArray()).Trim();
        // If every character is stripped, the name falls back to "work-orders".
        return string.IsNullOrWhiteSpace(result) ? "work-orders" : result;
    }
    private static string GetStr(Dictionary<string, object> row, string key) {
        // TryGetValue leaves value null when the key is missing, so a missing column and a null
        // value both become an empty string.
        row.TryGetValue(key, out var value);
        return value?.ToString() ?? string.Empty;
    }
}
