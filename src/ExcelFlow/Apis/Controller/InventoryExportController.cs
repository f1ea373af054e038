/*
 * Serves three POST endpoints that build inventory spreadsheets through IInventoryExportService
 * and return them as .xlsx downloads. Each action runs inside the base ExecuteFunction, which
 * supplies the requesting user and an optional application id. The id falls back to the user's own
 * ApplicationId before the service is called. The bytes of the returned stream are wrapped in a
 * FileResult with the spreadsheet content type and a generated name.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using GALREVAN.SLibrary.ExcelFlow.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller;

[ApiController]
[Route("v{api-version:apiVersion}")]
[ApiVersion("1.0")]
public class InventoryExportController : ExcelFollowController
{
    /// <summary>
    /// This is the single service behind all three exports.
    /// </summary>
    private readonly IInventoryExportService _inventoryExportService;

    public InventoryExportController(IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger,
        IInventoryExportService inventoryExportService) : base(httpRequestHelper, logger)
    {
        _inventoryExportService = inventoryExportService;
    }

    [HttpPost("stock-import/export-file")]
    public async Task<IActionResult> ExportExcelByStockImport([FromBody] StockMoveQueryModel queryModel)
    {
        var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
        {
            // An application id supplied by ExecuteFunction takes precedence; otherwise the
            // caller's own application scopes the query.
            var excelData = await _inventoryExportService.GetFileExcelStockImport(applicationId ?? actor.ApplicationId,
                queryModel);
            var stream = excelData;
            // The name is "ExportFile", then the suffix from ExcelHelper.CreateSuffixFileName,
            // then ".xlsx". All three endpoints share this prefix.
            var fileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() +
                           ".xlsx";
            // AddHeaderAndBuildContentType runs here, inside the request, so the expose-header is
            // set on this response before the file bytes are sent.
            return File(
                stream.ToArray(),
                AddHeaderAndBuildContentType(), fileName);
        });
        return result;
    }
    
    /// <summary>
    /// The export record id comes from the route, and this endpoint has no request body, unlike
    /// stock-import.
    /// </summary>
    [HttpPost("stock-export/{id}/export-file")]
    public async Task<IActionResult> ExportExcelByStockExportDetail(Guid id)
    {
        var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
        {
            var excelData = await _inventoryExportService.GetFileExcelStockExportDetail(applicationId ?? actor.ApplicationId,
                id);
            var stream = excelData;
            var fileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() +
                           ".xlsx";
            return File(
                stream.ToArray(),
                AddHeaderAndBuildContentType(), fileName);
        });
        return result;
    }
    
    [HttpPost("book-export-minutes/{id}/export-file")]
    public async Task<IActionResult> ExportExcelByBookExportMinutesDetail(Guid id)
    {
        var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
        {
            // Only this export also hands the requesting user to the service, along with the
            // record id.
            var excelData = await _inventoryExportService.GetFileExcelBookExportMinutesDetail(applicationId ?? actor.ApplicationId,
                id, actor);
            var stream = excelData;
            var fileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() +
                           ".xlsx";
            return File(
                stream.ToArray(),
                AddHeaderAndBuildContentType(), fileName);
        });
        return result;
    }
}
