/*
 * Serves two POST endpoints that export stock vouchers from the asset catalogue as .xlsx files
 * through one shared IExportStockService. Both actions take the same StockQueryModel and stamp its
 * VoucherType with "stock-import" or "stock-export" before the call. Both resolve the application
 * id with a fallback to the actor's ApplicationId and return the stream's bytes under an
 * ExportFile name with the ExcelHelper suffix.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SLibrary.ExcelFlow.Business.Stock;
using GALREVAN.SWarehouse.Business.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller
{
    /// <summary>
    /// Báo biểu tài sản
    /// </summary>
    [ApiController]
    [Route("v{api-version:apiVersion}")]
    [ApiVersion("1.0")]
    public class ReportStockController : ExcelFollowController
    {
        /// <summary>
        /// The single service behind both routes. The routes differ only in the VoucherType they
        /// set.
        /// </summary>
        private readonly IExportStockService _exportStockService;

        public ReportStockController(
            IHttpRequestHelper httpRequestHelper,
            ILogger<ApiControllerBase> logger,
            IExportStockService exportStockService) : base(
                httpRequestHelper,
                logger)
        {
            _exportStockService = exportStockService;
        }

        /// <summary>
        /// Xuất excel nhập kho ở danh mục tài sản
        /// </summary>
        /// <param name="queryModel"></param>
        [HttpPost("import-stock/export-file")]
        public async Task<IActionResult> ExportExcelByImportStock([FromBody] StockQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                // Overwrites any VoucherType the client sent, so this route always asks for
                // stock-import vouchers whatever the body says. The rest of the filter passes
                // through as posted.
                queryModel.VoucherType = "stock-import";

                MemoryStream stream = await _exportStockService.GetFileExcel(applicationId ?? actor.ApplicationId, queryModel);
                var resultFileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                // ToArray copies the buffered bytes whatever the stream's position. Both routes
                // use the same ExportFile prefix, so only the suffix tells their downloads apart.
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }

        /// <summary>
        /// Xuất excel xuất kho ở danh mục tài sản
        /// </summary>
        /// <param name="queryModel"></param>
        [HttpPost("export-stock/export-file")]
        public async Task<IActionResult> ExportExcelByExportStock([FromBody] StockQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                // Same as the import route except for this value, which replaces the client's
                // VoucherType with stock-export.
                queryModel.VoucherType = "stock-export";


                MemoryStream stream = await _exportStockService.GetFileExcel(applicationId ?? actor.ApplicationId, queryModel);
                var resultFileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }
    }
}
