/*
 * Offers two endpoints over the service behind IImportFileNetRecordService. A multipart form
 * upload imports a record collection and returns the service's result. A JSON request has the
 * service build a workbook, which is sent back as an .xlsx download. Both run inside
 * ExecuteFunction, use the request's application id or the acting user's when none is given, and
 * pass the acting user to the service.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.SLibrary.ExcelFlow.Apis.Controller;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.FileNetRecord;
using Swashbuckle.AspNetCore.Annotations;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;

namespace GALREVAN.SLibrary.ExtendApis.Controllers
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/node-import")]
    [ApiController]
    public class NodeImportController : ExcelFollowController
    {
        private readonly IImportFileNetRecordService _fileNetRecordService;
        public NodeImportController(
         IHttpRequestHelper httpRequestHelper,
         ILogger<ApiControllerBase> logger,
         IImportFileNetRecordService fileNetRecordService
            ): base(httpRequestHelper, logger)
        {
            _fileNetRecordService = fileNetRecordService;
        }

        /// <summary>
        /// API: import xử lý trả kết quả import.
        /// </summary>
        /// <param name="model">Node Model</param>
        /// <returns>Kết quả import.</returns>
        [HttpPost("filenet-record-collection")]
        public async Task<IActionResult> Statistic([FromForm]FileNetRecordRequestModel model)
        {
            return await ExecuteFunction(
                async (user, applicationId) =>
                {
                    var appId = applicationId ?? user.ApplicationId;
                    // The whole form-bound model is passed on, and the service's result is
                    // returned unchanged.
                    var result = await _fileNetRecordService.ImportFileNetRecordFile(appId, model, user);
                    return result;
                }
            );
        }

        [HttpPost("file-phich-excel")]
        public async Task<IActionResult> ExportFilePhichExcel([FromBody] NodeImportFilePhichModel queryModel)
        {
            return await ExecuteFunction(
                async (actor, applicationId) =>
                {
                    MemoryStream output = await _fileNetRecordService.ExportFilePhichOfFileNetRecord(applicationId ?? actor.ApplicationId, queryModel, actor);

                    // Closing a MemoryStream still leaves its buffer readable, so ToArray below
                    // returns every byte written.
                    output.Close();

                    // The download name is "File_phich_" plus the helper's suffix and an .xlsx
                    // extension.
                    var fileDownloadName = "File_phich_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                    return File(output.ToArray(), AddHeaderAndBuildContentType(), fileDownloadName);
                }
            );
        }
    }
}
