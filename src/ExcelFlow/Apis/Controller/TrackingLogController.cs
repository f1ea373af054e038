/*
 * Exports three tracking-log books as .xlsx downloads, each through its own method on one
 * ITrackingLogService: by reader types, by individual and by magazine. Each action resolves the
 * application id, falling back to the actor's ApplicationId when it is null, and passes the posted
 * filter model straight to the service. It then closes the returned MemoryStream and sends its
 * bytes under a fixed prefix plus the ExcelHelper suffix.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.TrackingLog;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller
{
    /// <summary>
    /// Báo biểu số theo dõi
    /// </summary>
    [ApiController]
    [Route("v{api-version:apiVersion}")]
    [ApiVersion("1.0")]
    public class TrackingLogController : ExcelFollowController
    {
        /// <summary>
        /// The only dependency. All three exports go through it, each to a different GetFileExcelBy
        /// method.
        /// </summary>
        private readonly ITrackingLogService _trackingLogService;

        public TrackingLogController(
            IHttpRequestHelper httpRequestHelper,
            ILogger<ApiControllerBase> logger,
            ITrackingLogService trackingLogService) : base(
                httpRequestHelper,
                logger)
        {
            _trackingLogService = trackingLogService;
        }

        #region export-file
        [HttpPost("tracking-log-reader-types/export-file")]
        public async Task<IActionResult> ExportExcelReaderTypes([FromBody] BaoCaoSoMuonTheoKieuBanDocQueryModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                // The reader-type filter from the body goes to the service unchanged. A null
                // applicationId falls back to the actor's ApplicationId.
                MemoryStream stream = await _trackingLogService.GetFileExcelByReaderTypes(applicationId ?? actor.ApplicationId, model);
                var resultFileName = "So_theo_doi_kieu_ban_doc_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                // ToArray still works on a MemoryStream after Close, so closing first still
                // returns the whole written content.
                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }
        /// <summary>
        /// Per-individual tracking export, filtered by ThongKeSoTheoDoiCaBietQueryModel. The flow
        /// is identical to the reader-types action above.
        /// </summary>
        [HttpPost("tracking-log-individual/export-file")]
        public async Task<IActionResult> ExportExcelIndividual([FromBody] ThongKeSoTheoDoiCaBietQueryModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                MemoryStream stream = await _trackingLogService.GetFileExcelByIndividual(applicationId ?? actor.ApplicationId, model);
                var resultFileName = "So_theo_doi_ca_biet_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }
        /// <summary>
        /// The magazine export uses SoTheoDoiBaoTapChiQueryModel. Its flow otherwise matches the
        /// two actions above.
        /// </summary>
        [HttpPost("tracking-log-magazine/export-file")]
        public async Task<IActionResult> ExportExcelMagazine([FromBody] SoTheoDoiBaoTapChiQueryModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                MemoryStream stream = await _trackingLogService.GetFileExcelByMagazine(applicationId ?? actor.ApplicationId, model);
                var resultFileName = "So_theo_doi_bao_tap_chi" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }
        #endregion
    }
}
