/*
 * Exposes eight POST endpoints that each build one reader-side Excel report and send it back as an
 * .xlsx download. Every action follows the same path. ExecuteFunction from the base class supplies
 * an actor and an optional application id, and the id falls back to the actor's own ApplicationId
 * when it is null. The matching injected report service then fills a MemoryStream. Its bytes are
 * returned through File, with the content type from AddHeaderAndBuildContentType and a name made
 * of a fixed prefix plus the ExcelHelper suffix. Each service backs exactly one action.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Report;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller
{
    /// <summary>
    /// Báo biểu độc giả
    /// </summary>
    [ApiController]
    [Route("v{api-Version:apiVersion}")]
    [ApiVersion("1.0")]
    public class ReportReaderController : ExcelFollowController
    {
        /// <summary>
        /// One report service per export endpoint. Each is set once by the constructor and only
        /// read afterwards.
        /// </summary>
        private readonly IReaderBorrowDocumentService _readerBorrowDocumentService;
        private readonly IReaderViolationService _readerVioltionService;
        private readonly IReaderDepositOrFineService _readerDepositOrFineService;
        private readonly IReaderQuantityUserService _readerQuantityUserService;
        private readonly IReaderDocumentUsageService _readerDocumentUsageService;
        private readonly IReaderInformationServedService _readerInformationServedService;
        private readonly IReaderMostBorrowService _readerMostBorrowService;
        private readonly IReaderNotCirculateService _readerNotCirculateService;
        /// <summary>
        /// Passes the request helper and logger to the ExcelFollowController base and keeps the
        /// eight report services supplied through the constructor parameters.
        /// </summary>
        public ReportReaderController(
            IHttpRequestHelper httpRequestHelper,
            ILogger<ApiControllerBase> logger,
            IReaderBorrowDocumentService readerBorrowDocumentService,
            IReaderViolationService readerVioltionService,
            IReaderDepositOrFineService readerDepositOrFineService,
            IReaderQuantityUserService readerQuantityUserService,
            IReaderDocumentUsageService readerDocumentUsageService,
            IReaderInformationServedService readerInformationServedService,
            IReaderMostBorrowService readerMostBorrowService,
            IReaderNotCirculateService readerNotCirculateService
            ) : base(
                httpRequestHelper,
                logger)
        {
            _readerBorrowDocumentService = readerBorrowDocumentService;
            _readerVioltionService = readerVioltionService;
            _readerDepositOrFineService = readerDepositOrFineService;
            _readerQuantityUserService = readerQuantityUserService;
            _readerDocumentUsageService = readerDocumentUsageService;
            _readerInformationServedService = readerInformationServedService;
            _readerMostBorrowService = readerMostBorrowService;
            _readerNotCirculateService = readerNotCirculateService;
        }
        #region Độc giả

        #region export-file
        /// <summary>
        /// The body carries a BaseOrderQueryModel filter, which goes to the borrow-report service
        /// unchanged along with the resolved application id.
        /// </summary>
        [HttpPost("report-reader-borrow/export-file")]
        public async Task<IActionResult> ExportBorrowDocumentFileExcel([FromBody] BaseOrderQueryModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                // Uses the application id handed to the lambda and, only when that is null, the
                // actor's own ApplicationId, so a request either targets the given application or
                // defaults to the caller's.
                MemoryStream stream = await _readerBorrowDocumentService.GetFileExcel(applicationId ?? actor.ApplicationId, model);
                var resultFileName = "Bao_cao_doc_gia_dang_muon_sach" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                // Closing before copying does no harm: MemoryStream.ToArray still returns the full
                // buffered contents after Close, so the next line sends every byte the service
                // wrote.
                stream.Close();
                // ToArray copies the whole buffer regardless of the stream's Position, so the
                // service does not need to rewind the stream before returning it.
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            // Whatever ExecuteFunction yields for this lambda is returned to the client as is.
            return result;
        }

        /// <summary>
        /// Takes an OrderPaymentQueryModel filter instead of the base order model. Otherwise it
        /// follows the same resolve, fill, close and copy flow as the borrow export.
        /// </summary>
        [HttpPost("report-reader-violation/export-file")]
        public async Task<IActionResult> ExportVioltionDocumentFileExcel([FromBody] OrderPaymentQueryModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                MemoryStream stream = await _readerVioltionService.GetFileExcel(applicationId ?? actor.ApplicationId, model);
                var resultFileName = "Bao_cao_doc_gia_vi_pham_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }
        /// <summary>
        /// The deposit and fine report is filtered by ThongKeTienCocPhatQueryModel and sent through
        /// the same close-then-copy sequence.
        /// </summary>
        [HttpPost("report-deposit-fine/export-file")]
        public async Task<IActionResult> ExportDepositOrFineFileExcel([FromBody] ThongKeTienCocPhatQueryModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                MemoryStream stream = await _readerDepositOrFineService.GetFileExcel(applicationId ?? actor.ApplicationId, model);
                var resultFileName = "Bao_cao_tien_coc_phat_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }

        /// <summary>
        /// The card-issue count report takes its own query model and passes it through untouched.
        /// </summary>
        [HttpPost("report-quantity-user/export-file")]
        public async Task<IActionResult> ExportQuantityUserFileExcel([FromBody] ThongKeSoLuongDocGiaCapTheQueryModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                MemoryStream stream = await _readerQuantityUserService.GetFileExcel(applicationId ?? actor.ApplicationId, model);
                var resultFileName = "Bao_cao_doc_gia_cap_the_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }

        [HttpPost("report-document-usage/export-file")]
        public async Task<IActionResult> ExportDocumentUsageFileExcel([FromBody] ThongKeSuDungTaiLieuQueryModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                MemoryStream stream = await _readerDocumentUsageService.GetFileExcel(applicationId ?? actor.ApplicationId, model);
                var resultFileName = "Bao_cao_tai_lieu_su_dung_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }

        [HttpPost("report-information-served/export-file")]
        public async Task<IActionResult> ExportInformationServedFileExcel([FromBody] ThongKeTinhHinhPhucVuQueryModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                MemoryStream stream = await _readerInformationServedService.GetFileExcel(applicationId ?? actor.ApplicationId, model);
                var resultFileName = "Bao_cao_tinh_hinh_phuc_vu_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }

        /// <summary>
        /// Takes no request body, so the most-borrow service receives only the application id and
        /// the report cannot be filtered per request.
        /// </summary>
        [HttpPost("report-most-borrow/export-file")]
        public async Task<IActionResult> ExportMostBorrowFileExcel()
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                MemoryStream stream = await _readerMostBorrowService.GetFileExcel(applicationId ?? actor.ApplicationId);
                var resultFileName = "Bao_cao_ban_muon_nhieu_nhat_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }

        /// <summary>
        /// Like the most-borrow export, this takes no body, and the service is called with the
        /// resolved application id alone.
        /// </summary>
        [HttpPost("report-not-circulate/export-file")]
        public async Task<IActionResult> ExportNotCirculateFileExcel()
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                MemoryStream stream = await _readerNotCirculateService.GetFileExcel(applicationId ?? actor.ApplicationId);
                var resultFileName = "Bao_cao_ban_doc_khong_luu_thong_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                stream.Close();
                return File(stream.ToArray(), AddHeaderAndBuildContentType(), resultFileName);
            });

            return result;
        }
        #endregion
        #endregion
    }
}
