/*
 * Serves three Excel-flow endpoints: importing document data from an uploaded Excel file,
 * downloading the blank template for that import, and a statistic query posted as JSON. Each
 * action runs inside ExecuteFunction, which supplies the acting user and an optional application
 * id that falls back to the user's own. The additional management service does the work for the
 * import and the statistic query. The template download instead reads a fixed file through
 * ExcelHelper and returns its bytes.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Metadata.Models;
using GALREVAN.SLibrary.ExcelFlow.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using Swashbuckle.AspNetCore.Annotations;
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller
{
    [ApiController]
    [Route("v{api-version:apiVersion}")]
    [ApiVersion("1.0")]
    public class AdditionalManagementController : ExcelFollowController
    {
        private readonly IAdditionalManagementService _additionalManagementService;
        public AdditionalManagementController(IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger, IAdditionalManagementService additionalManagementService) : base(httpRequestHelper, logger)
        {
            _additionalManagementService = additionalManagementService;
        }

        [HttpPost("order-supplier/import-document")]
        [ProducesResponseType(typeof(ResponseList<DocumentDataReadFromExcelResponseModel>), 200)]
        public async Task<IActionResult> ReadDocumentDataFromExcel([FromForm] FileRequestModel model)
        {
            return await ExecuteFunction(
                async (actor, applicationId) =>
                {
                    // Besides the application id and the uploaded file, the caller's user id is
                    // also handed to the service.
                    var documents = await _additionalManagementService.ReadDocumentDataFromExcel(applicationId ?? actor.ApplicationId, model.File, actor.UserId);

                    return documents;
                }
            );
        }

        [HttpGet("order-supplier/download-document-template-file")]
        public async Task<IActionResult> DownloadDocumentTemplateFile()
        {
            return await ExecuteFunction(
                async (actor, applicationId) =>
                {
                    // The template is chosen by a fixed name under ExcelFlowConstants.FolderPath,
                    // so nothing in the request affects which file is read.
                    var output =await ExcelHelper.GetFileTemplate(ExcelFlowConstants.FolderPath,
                      "TemplateDocumentImport.xlsx");

                    output.Close();

                    // The download name is "ExportFile" plus a suffix from
                    // ExcelHelper.CreateSuffixFileName, not the template's own file name.
                    var fileDownloadName = "ExportFile" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                    return File(output.ToArray(), AddHeaderAndBuildContentType(), fileDownloadName);
                }
            );
        }

        [HttpPost("statistic/thong-ke-ti-le-dat-muon")]
        [ProducesResponseType(typeof(ResponseList<ThongKeTiLeDatMuonResponseModel>), 200)]
        public async Task<IActionResult> GetAllThongKeTiLeDatMuon([FromBody] ThongKeTiLeDatMuonQueryModel queryModel)
        {
            return await ExecuteFunction(
                async (actor, applicationId) =>
                {
                    var appId = applicationId ?? actor.ApplicationId;

                    // The body-bound query model is forwarded unchanged, and the response is the
                    // service's list result.
                    var result = await _additionalManagementService.GetListThongKeTiLeDatMuon(appId, queryModel);

                    return result;
                }
            );
        }

    }
}
