/*
 * Exposes seven POST endpoints that turn a JSON query body into a generated report file and return
 * it as a download. Every action passes a lambda to the inherited ExecuteFunction, which supplies
 * an actor and an optional application id. The lambda picks the id and asks one of three injected
 * services for the file stream. It then returns the stream's bytes with the base class's content
 * type and a file name built from a fixed prefix plus ExcelHelper's suffix.
 */
#region

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Circulate;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;

#endregion

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller;

/// <summary>
/// The version is a route segment, so under version 1.0 an action mapped to
/// "report-bring-book/export-file" answers at "v1.0/report-bring-book/export-file".
/// </summary>
[ApiController]
[Route("v{api-version:apiVersion}")]
[ApiVersion("1.0")]
public class ReportCirculateController(IHttpRequestHelper httpRequestHelper,
    ILogger<GALREVAN.Framework.ApiUtils.Controllers.ApiControllerBase> logger  ,
    IBringExpiredBookService bringExpiredBookService,
    IBorrowTicketService borrowTicketService,
    IBorrowExcelService borrowExcelService)
    : ExcelFollowController(httpRequestHelper, logger)
{
    /// <summary>
    /// The first two actions use this service, the next two use the ticket service, and the last
    /// three use the excel service.
    /// </summary>
    private readonly IBringExpiredBookService _bringExpiredBookService = bringExpiredBookService;
    private readonly IBorrowTicketService _borrowTicketService = borrowTicketService;
    private readonly IBorrowExcelService _borrowExcelService = borrowExcelService;
    
    [HttpPost("report-bring-book/export-file")]
    public async Task<IActionResult> ExportExcelByBringBook([FromBody] OrderLineItemQueryModel queryModel)
    {
        var actionResult = await ExecuteFunction(async (actor, applicationId) =>
        {
            // The application id handed in by ExecuteFunction wins; only when it is null is the
            // actor's own ApplicationId used, so null with actor id 7 queries application 7.
            var resultStream = await _bringExpiredBookService.GetFileExcelBringBook(applicationId ?? actor.ApplicationId,queryModel);
            // The name is "ExportFile", then the helper's suffix, then ".xlsx"; the next three
            // actions build it the same way.
            var fileName = $"ExportFile{ExcelHelper.CreateSuffixFileName()}.xlsx";
            // ToArray copies the whole report into one byte array, so the complete file sits in
            // memory before the response is written.
            return File(resultStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
        });

        return actionResult;
    }

    [HttpPost("report-expired-book/export-file")]
    public async Task<IActionResult> ExportExcelByExpiredBook([FromBody] OrderLineItemQueryModel queryModel)
    {
        var actionResult = await ExecuteFunction(async (actor, applicationId) =>
        {
            var resultStream = await _bringExpiredBookService.GetFileExcelExpiredBook(applicationId ?? actor.ApplicationId,queryModel);
            var fileName = $"ExportFile{ExcelHelper.CreateSuffixFileName()}.xlsx";
            return File(resultStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
        });

        return actionResult;
    }
    
    [HttpPost("report-borrow-ticket/export-file")]
    public async Task<IActionResult> ExportExcelByBorrowTicket([FromBody] BaseOrderQueryModel queryModel)
    {
        var actionResult = await ExecuteFunction(async (actor, applicationId) =>
        {
            var resultStream = await _borrowTicketService.GetFileExcelBorrowTicket(applicationId ?? actor.ApplicationId,queryModel);
            var fileName = $"ExportFile{ExcelHelper.CreateSuffixFileName()}.xlsx";
            return File(resultStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
        });

        return actionResult;
    }

     [HttpPost("report-history-borrow/export-file")]
    public async Task<IActionResult> ExportExcelByHistoryBorrow([FromBody] BaseOrderQueryModel queryModel)
    {
        var actionResult = await ExecuteFunction(async (actor, applicationId) =>
        {
            var resultStream = await _borrowTicketService.GetFileExcelHistoryBorrow(applicationId ?? actor.ApplicationId,queryModel);
            var fileName = $"ExportFile{ExcelHelper.CreateSuffixFileName()}.xlsx";
            return File(resultStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
        });

        return actionResult;
    }
    
    [HttpPost("excel-borrow-ticket/export-file")]
    public async Task<IActionResult> ExportExcelByFilter([FromBody] OrderLineItemQueryModel queryModel)
    {
        var actionResult = await ExecuteFunction(async (actor, applicationId) =>
        {
            var id = applicationId ?? actor.ApplicationId;
            // The two string arguments are passed empty here and in the Word and statistic exports
            // below.
            var memoryStream = await _borrowExcelService.GetFileExcel(id, "", "", queryModel);
            // Close runs before ToArray; a MemoryStream still returns its bytes from ToArray after
            // closing, so this order relies on the service returning one.
            memoryStream.Close();

            var fileName = $"sach_muon{ExcelHelper.CreateSuffixFileName()}.xlsx";
            return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
        });

        return actionResult;
    }
    
    [HttpPost("borrow-ticket/export-word")]
    public async Task<IActionResult> ExportWordByFilter([FromBody] OrderLineItemQueryModel queryModel)
    {
        var actionResult = await ExecuteFunction(async (actor, applicationId) =>
        {
            var id = applicationId ?? actor.ApplicationId;
            var memoryStream = await _borrowExcelService.GetFileWord(id, "", "", queryModel);
            memoryStream.Close();

            // The Word export reuses the "sach_muon" prefix of the Excel filter export and differs
            // only by the ".docx" extension.
            var fileName = $"sach_muon{ExcelHelper.CreateSuffixFileName()}.docx";
            return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
        });

        return actionResult;
    }

    [HttpPost("excel-borrow-ticket/statistic")]
    public async Task<IActionResult> ExportExcelByDate([FromBody] OrderLineItemQueryModel queryModel)
    {
        var actionResult = await ExecuteFunction(async (actor, applicationId) =>
        {
            var id = applicationId ?? actor.ApplicationId;
            // The statistic export is fed the same OrderLineItemQueryModel as the filter export
            // but gets its own "theo_doi_ban_doc_" file name prefix.
            var memoryStream = await _borrowExcelService.GetFileExcelStatistic(id, "", "", queryModel);
            memoryStream.Close();

            var fileName = $"theo_doi_ban_doc_{ExcelHelper.CreateSuffixFileName()}.xlsx";
            return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
        });

        return actionResult;
    }
}
