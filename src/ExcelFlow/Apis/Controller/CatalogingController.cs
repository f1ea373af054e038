/*
 * Exposes HTTP endpoints that import a cataloging spreadsheet, validate one, serve a blank
 * template, and export cataloging reports, lists and detail sheets as Excel or Word files. Each
 * action passes a lambda to the inherited ExecuteFunction, which supplies the acting user and an
 * optional application id. When no application id is given, the lambda uses the actor's own one.
 * The import, validation and most exports go to the injected export service, the report export
 * goes to the report service, and the template is read through ExcelHelper. Each file action gets
 * a MemoryStream, closes it, copies out its bytes, and returns them as a file with a
 * timestamp-style suffix in its name.
 */
using Responses = GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Controllers;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.ApiUtils.Utils;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Business;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Metadata.Models;
using System.IO;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Cataloging;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SearchService.Business;
using System.Collections.Generic;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller
{
    /// <summary>
    /// The route prefix puts the API version segment, matched against ApiVersion 1.0, in front of
    /// every action route declared below.
    /// </summary>
    [ApiController]
    [Route("v{api-version:apiVersion}/")]
    [ApiVersion("1.0")]
    public class CatalogingController : ExcelFollowController
    {
        /// <summary>
        /// Used only by ExportFileExcel, the filtered cataloging report.
        /// </summary>
        private readonly ICatalogingReportService _catalogingReportService;
        /// <summary>
        /// Handles the import, validation and every other export action in this controller.
        /// </summary>
        private readonly ICatalogingExportService _catalogingExportService;
       
        /// <summary>
        /// The request helper and logger go to the base controller; the two services are kept for
        /// the actions.
        /// </summary>
        public CatalogingController(IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger,
            ICatalogingReportService catalogingReportService, ICatalogingExportService catalogingExportService
            ) : base(httpRequestHelper, logger)
        {
            
            _catalogingReportService = catalogingReportService;
            _catalogingExportService = catalogingExportService;
        }

        /// <summary>
        /// The response is declared as a ResponseObject wrapping the int that the import service
        /// returns.
        /// </summary>
        [HttpPost("nodes/cataloging/import-file")]
        [ProducesResponseType(typeof(Responses.ResponseObject<int>), 200)]
        public async Task<IActionResult> CreateNodes([FromForm] FileRequestModel model)
        {
            var result = await ExecuteFunction<int>(async (actor, applicationId) =>
            {
                // The uploaded form file and the actor go to the service together, so the import
                // runs under the caller's identity and the resolved application.
                int response = await _catalogingExportService.ImportByFileExcel(applicationId ?? actor.ApplicationId, model.File, actor);
                return response;
            });
            return result;
        }
        /// <summary>
        /// Returns a spreadsheet, built by the service from the upload, rather than a JSON result.
        /// </summary>
        [HttpPost("nodes/cataloging/validate-file")]
        public async Task<IActionResult> GetFileValidate([FromForm] FileRequestModel model)
        {
            var result = await ExecuteFunction<FileContentResult>(async (actor, applicationId) =>
            {
                MemoryStream result = await _catalogingExportService.ValidateFileExcel(applicationId ?? actor.ApplicationId, model.File, actor);
                // Closing before ToArray is harmless, because MemoryStream.ToArray still returns
                // the buffered bytes after the stream is closed.
                result.Close();
                var fileName = "Validate_import_bien_muc_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";
                return File(
                    result.ToArray(),
                    AddHeaderAndBuildContentType(),
                    fileName
                );
            });
            return result;
        }

        /// <summary>
        /// Takes no input; the same stored template is returned on every call, with only the file
        /// name suffix changing.
        /// </summary>
        [HttpGet("nodes/cataloging/template-file")]
        public async Task<IActionResult> GetFileTemplate()
        {
            var result = await ExecuteFunction<FileContentResult>(async (actor, applicationId) =>
            {
                // The template is loaded from the fixed folder in ExcelFlowConstants.FolderPath by
                // its fixed file name, so renaming that file breaks this endpoint.
                MemoryStream memoryStream = await ExcelHelper.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateCatalogingImport.xlsx");
                memoryStream.Close();
                var fileName = "Template_import_bien_muc_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";
                return File(
                    memoryStream.ToArray(),
                    AddHeaderAndBuildContentType(),
                    fileName
                );
            });
            return result;
        }

        #region Báo cáo biên mục

        /// <summary>
        /// All query parameters are optional. A missing filter is simply left out of the search, so
        /// a request with none of them covers the whole application.
        /// </summary>
        [HttpGet("cataloging-report/export-file")]
        public async Task<IActionResult> ExportFileExcel([FromQuery] Guid? archiveTypeId, [FromQuery] Guid? recordCollectionId, [FromQuery] string objectType,
            [FromQuery]bool? haveRFID, [FromQuery] DateTime? dateFrom,
            [FromQuery] DateTime? dateTo, [FromQuery] bool force = false)
        {
            var result = await ExecuteFunction<FileContentResult>(async (actor, applicationId) =>
            {
                // Only filters with a value are added, so the required-filter list may end up
                // empty.
                var fieldFilters = new List<SearchDocumentFieldFilter>();
                AddFieldFilters(fieldFilters, "metadata.ArchiveTypeId.keyword", archiveTypeId?.ToString());
                AddFieldFilters(fieldFilters, "metadata.RecordCollectionId.keyword", recordCollectionId?.ToString());
                // A bool prints as "True" or "False", so AddFieldFilters lowercases it to "true"
                // or "false" before it is matched against the keyword field.
                AddFieldFilters(fieldFilters, "metadata.HaveRFID.keyword", haveRFID?.ToString());
                // Resolved once here, because the same id goes both into the query model and to
                // the service call.
                Guid appliId = applicationId ?? actor.ApplicationId;
                SearchDocumentQueryModel queryModel = new()
                {
                    ApplicationId = appliId,
                    RequiredFieldFilters = fieldFilters,
                    ObjectType = objectType
                };
                // The dates are set only when supplied, so otherwise the query model keeps its own
                // default for DateFrom and DateTo.
                if (dateFrom != null)
                {
                    queryModel.DateFrom = dateFrom.Value;
                }
                if (dateTo != null)
                {
                    queryModel.DateTo = dateTo.Value;
                }
                // Two empty strings are passed along with the query model, which carries the
                // filters and dates built above.
                MemoryStream result = await _catalogingReportService.GetFileExcel(appliId, string.Empty, string.Empty, queryModel);
                result.Close();
                var fileName = "Bao_cao_bien_muc" + ExcelHelper.CreateSuffixFileName() + ".xlsx";
                return File(
                    result.ToArray(),
                    AddHeaderAndBuildContentType(),
                    fileName
                );
            });
            return result;
        }
        #endregion


        #region Xuất danh sách biên mục
        /// <summary>
        /// Xuất file danh sách bản ghi trong Elastic 
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        [HttpPost("cataloging-excel/export-file")]
        public async Task<IActionResult> ExportExcelByFilter([FromBody] FileSearchQueryModel queryModel)
        {
            var result = await ExecuteFunction<FileContentResult>(async (actor, applicationId) =>
            {
                var appliId = applicationId ?? actor.ApplicationId;
                // The client's FileSearchQueryModel goes to the service as sent; only the
                // application id is resolved here.
                MemoryStream result = await _catalogingExportService.GetFileExcelCataloging(appliId, string.Empty, string.Empty, queryModel);
                result.Close();
                var fileName = "quan_ly_bien_muc_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";
                return File(
                    result.ToArray(),
                    AddHeaderAndBuildContentType(),
                    fileName
                );
            });
            return result;
        }
        #endregion
        #region Xuất file word danh sách biên mục
        /// <summary>
        /// Xuất file word danh sách bản ghi trong Elastic
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        [HttpPost("cataloging-docx/export-file")]
        public async Task<IActionResult> ExportWordByFilter([FromBody] FileSearchQueryModel queryModel)
        {
            var result = await ExecuteFunction<FileContentResult>(async (actor, applicationId) =>
            {
                var appliId = applicationId ?? actor.ApplicationId;
                // Same input as the Excel list export, but the service builds a Word document,
                // hence the .docx name below.
                MemoryStream result = await _catalogingExportService.GetFileWordCataloging(appliId, string.Empty, string.Empty, queryModel);
                result.Close();
                var fileName = "quan_ly_bien_muc_" + ExcelHelper.CreateSuffixFileName() + ".docx";
                return File(
                    result.ToArray(),
                    AddHeaderAndBuildContentType(),
                    fileName
                );
            });
            return result;
        }
        #endregion
        #region Xuất file word thư mục bài trích
        [HttpPost("cataloging-excerpt-docx/export-file")]
        public async Task<IActionResult> ExportExcerptWordByFilter([FromBody] FileSearchQueryModel queryModel)
        {
            var result = await ExecuteFunction<FileContentResult>(async (actor, applicationId) =>
            {
                var appliId = applicationId ?? actor.ApplicationId;
                // Unlike the list exports, this service call takes only the application id and the
                // query model.
                MemoryStream result = await _catalogingExportService.GetExcerptFileWordCataloging(appliId, queryModel);
                result.Close();
                var fileName = "thu_muc_bai_trich_" + ExcelHelper.CreateSuffixFileName() + ".docx";
                return File(
                    result.ToArray(),
                    AddHeaderAndBuildContentType(),
                    fileName
                );
            });
            return result;
        }
        #endregion
        #region Xuất excel theo id
        /// <summary>
        /// Export file excel theo id của respartner
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet("cataloging-detail/{id}/export-file")]
        public async Task<IActionResult> ExportExcelByRespartner(Guid id)
        {
            var result = await ExecuteFunction<FileContentResult>(async (actor, applicationId) =>
            {
                // The record is picked by the route id, and the actor is passed so the service can
                // work on the caller's behalf.
                MemoryStream result = await _catalogingExportService.GetFileExcel(applicationId ?? actor.ApplicationId, id, actor);
                result.Close();
                var fileName = "Chi_tiet_bien_muc_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";
                return File(
                    result.ToArray(),
                    AddHeaderAndBuildContentType(),
                    fileName
                );
            });
            return result;
        }
        #endregion
        /// <summary>
        /// Xuất danh sách Biên mục cá thể
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        [HttpPost("cataloging-individual/export-file")]
        public async Task<IActionResult> ExporCataloginIndividualByFilter([FromBody] FileSearchQueryModel queryModel)
        {
            // Same flow as the other list exports; the service selects the individual-copy data
            // for the query.
            var result = await ExecuteFunction<FileContentResult>(async (actor, applicationId) =>
            {
                var appliId = applicationId ?? actor.ApplicationId;
                MemoryStream result = await _catalogingExportService.GetFileExcelIndividual(appliId, queryModel);
                result.Close();
                var fileName = "so_dkcb_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";
                return File(
                    result.ToArray(),
                    AddHeaderAndBuildContentType(),
                    fileName
                );
            });
            return result;
        }

        #region xuất file word cá thể
        /// <summary>
        /// Xuất file word danh sách bản ghi
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        [HttpPost("cataloging-individual/export-word")]
        public async Task<IActionResult> ExporWordCataloginIndividualByFilter([FromBody] FileSearchQueryModel queryModel)
        {
            // Word counterpart of the individual export above, with a different file name prefix.
            var result = await ExecuteFunction<FileContentResult>(async (actor, applicationId) =>
            {
                var appliId = applicationId ?? actor.ApplicationId;
                MemoryStream result = await _catalogingExportService.GetFileWordIndividual(appliId, queryModel);
                result.Close();
                var fileName = "danh_sach_tai_lieu_mat_huhong" + ExcelHelper.CreateSuffixFileName() + ".docx";
                return File(
                    result.ToArray(),
                    AddHeaderAndBuildContentType(),
                    fileName
                );
            });
            return result;
        }

        /// <summary>
        /// Appends an exact-match filter for one field, but only when a value is present.
        /// </summary>
        private static void AddFieldFilters(List<SearchDocumentFieldFilter> fieldFilters, string fieldName, string? fieldValue)
        {
            // Null and empty values are skipped, so a missing query parameter adds no filter at
            // all rather than one that matches nothing.
            if (!string.IsNullOrEmpty(fieldValue))
            {
                // The value is lowercased, so "True" becomes "true". A Guid string is already
                // lowercase and stays as it is, for example "3f2a…" keeps its form.
                fieldFilters.Add(new SearchDocumentFieldFilter
                {
                    FieldName = fieldName,
                    FilterValue = fieldValue.ToLower()
                });
            }
        }
        #endregion
    }

}
