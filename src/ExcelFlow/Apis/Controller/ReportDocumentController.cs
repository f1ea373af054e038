/*
 * Turns report and category-management requests into Excel downloads, and imports category data
 * from an uploaded Excel file. Every action runs its work through the inherited ExecuteFunction,
 * which hands the lambda an actor and a nullable application id. The lambda calls one report
 * service to build the workbook, copies the stream into a byte array and returns it as a file with
 * a prefixed, suffixed name. The one exception is the import action, which returns the service's
 * result rather than a file.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using GALREVAN.Metadata.Models;
using GALREVAN.OrderService.Business;
using GALREVAN.SearchService.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.CategoryManagement;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller
{
    /// <summary>
    /// Each route below is appended to the version segment, so for the declared version 1.0 a path
    /// looks like v1.0/report-document-category/export-file.
    /// </summary>
    [ApiController]
    [Route("v{api-version:apiVersion}")]
    [ApiVersion("1.0")]
    public class ReportDocumentController : ExcelFollowController
    {
        /// <summary>
        /// Most report actions below share the same few services, which are chosen by the report
        /// they produce rather than one service per action.
        /// </summary>
        private readonly IDocumentCategoryService _documentCategoryService;
        private readonly IDocumentAuthorService _documentAuthorService;
        private readonly IBorrowStatusService _borrowStatusService;
        private readonly IMostBorrowedService _mostBorrowedService;
        /// <summary>
        /// Serves seven actions: the document export, delivered, individual borrow, type-docs,
        /// warehouse, most-circulated and not-circulated reports, each through its own GetFileExcel
        /// variant.
        /// </summary>
        private readonly IDocumentExportService _documentExportService;
        private readonly IDocumentQuantityService _documentQuantityService;
        private readonly IMostReadBookByArchiveTypeService _mostReadBookByArchiveTypeService;
        /// <summary>
        /// Backs both the import-warehouse and export-warehouse actions; the only thing that tells
        /// the two reports apart is the VoucherType the action writes into the query before calling
        /// it.
        /// </summary>
        private readonly IExportWarehouseService _exportWarehoseService;

        private readonly IBaseCategoryService _baseCategoryService;

        /// <summary>
        /// Handles all three category-management actions: the filtered export, the blank template
        /// and the Excel import.
        /// </summary>
        private readonly ICategoryManagementService _categoryManagementService;


        /// <summary>
        /// Only the request helper and logger go to the base class; every other dependency is kept
        /// in a field for the actions.
        /// </summary>
        public ReportDocumentController(
            IHttpRequestHelper httpRequestHelper,
            ILogger<ApiControllerBase> logger,
            IDocumentCategoryService documentCategoryService,
            IDocumentAuthorService documentAuthorService,
            IBorrowStatusService borrowStatusService,
            IMostBorrowedService mostBorrowedService,
            IDocumentExportService documentExportService,
            IDocumentQuantityService documentQuantityService,
            IMostReadBookByArchiveTypeService mostReadBookByArchiveTypeService,
            IExportWarehouseService exportWarehoseService,

            IBaseCategoryService baseCategoryService,

            ICategoryManagementService categoryManagementService
            ) : base(httpRequestHelper, logger)
        {
            _documentCategoryService = documentCategoryService;
            _documentAuthorService = documentAuthorService;
            _borrowStatusService= borrowStatusService;
            _mostBorrowedService = mostBorrowedService;
            _documentExportService = documentExportService;
            _documentQuantityService = documentQuantityService;
            _mostReadBookByArchiveTypeService = mostReadBookByArchiveTypeService;
            _exportWarehoseService = exportWarehoseService;

            _baseCategoryService = baseCategoryService;

            _categoryManagementService = categoryManagementService;
        }
        /// <summary>
        /// Exports the document-category report filtered by the JSON body; it is a POST so the
        /// filter can travel in the request body. The later report actions follow this same shape
        /// and differ only in service, query model and file name.
        /// </summary>
        [HttpPost("report-document-category/export-file")]
        public async Task<IActionResult> ExportExcelBySearchDocumentCategory(
            [FromBody] SearchDocumentQueryModel queryModel)
        {
            // The application id passed to the lambda takes priority; when it is null, the id of
            // the acting user's application is used instead.
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _documentCategoryService.GetFileExcel(applicationId ?? actor.ApplicationId,
                    queryModel);
                // Closing first still leaves the bytes readable when the stream is a MemoryStream,
                // since ToArray returns the buffer's contents after close.
                memoryStream.Close();

                // Each call gets a fresh name from the fixed prefix, the helper's suffix and the
                // .xlsx extension, such as the prefix followed by the suffix and then .xlsx.
                var fileName = "Bao_cao_danh_muc_tai_lieu_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                // The byte array goes out as the response body, with the content type from
                // AddHeaderAndBuildContentType and the name the browser offers when saving.
                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Takes the same query model as the category report but asks the author service; the file
        /// name speaks of publishers, not authors.
        /// </summary>
        [HttpPost("report-document-author/export-file")]
        public async Task<IActionResult> ExportExcelBySearchDocumentAuthor(
            [FromBody] SearchDocumentQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _documentAuthorService.GetFileExcel(applicationId ?? actor.ApplicationId,
                    queryModel);
                memoryStream.Close();

                var fileName = "Bao_cao_tai_lieu_theo_nha_xuat_ban_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Borrow-status report, filtered by an order line item query rather than a document query.
        /// </summary>
        [HttpPost("report-document-borrow-status/export-file")]
        public async Task<IActionResult> ExportExcelByBorrowStatus(
            [FromBody] OrderLineItemQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _borrowStatusService.GetFileExcel(applicationId ?? actor.ApplicationId,
                    queryModel);
                memoryStream.Close();

                var fileName = "Bao_cao_tinh_trang_muon_tra_" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Uses the same order line item query model as the borrow-status report, with the
        /// most-borrowed service producing the workbook.
        /// </summary>
        [HttpPost("report-document-most-borrowed/export-file")]
        public async Task<IActionResult> ExportExcelByMostBorrowed(
            [FromBody] OrderLineItemQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _mostBorrowedService.GetFileExcel(applicationId ?? actor.ApplicationId, queryModel);
                memoryStream.Close();

                var fileName = "Bao_cao_sach_muon_nhieu_nhat_don_vi_quan_ly_ExportFile" +
                               ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;

        }

        /// <summary>
        /// Uses a stock inventory line query; its file name is only the generic ExportFile prefix
        /// plus suffix, so it cannot be told apart by name from the other generic exports.
        /// </summary>
        [HttpPost("report-document-export/export-file")]
        public async Task<IActionResult> ExportExcelByDocumentExport([FromBody] StockInventoryLineQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _documentExportService.GetFileExcel(applicationId ?? actor.ApplicationId, queryModel);
                memoryStream.Close();

                var fileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Document-quantity statistics; like the previous action it downloads under the generic
        /// ExportFile name.
        /// </summary>
        [HttpPost("report-document-quantity-export/export-file")]
        public async Task<IActionResult> ExportExcelByDocumentQuantityExport([FromBody] ThongKeTaiLieuQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _documentQuantityService.GetFileExcel(applicationId ?? actor.ApplicationId, queryModel);
                memoryStream.Close();

                var fileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// The first of several actions that call a dedicated method on the shared document export
        /// service, each with its own query model.
        /// </summary>
        [HttpPost("report-document-delivered/export-file")]
        public async Task<IActionResult> ExportExcelByDocumentDeliveredExport(
            [FromBody] ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _documentExportService.GetFileExcelDeliveredExport(applicationId ?? actor.ApplicationId, queryModel);
                memoryStream.Close();

                var fileName = "Bao_cao_thong_ke_giao_nhan_tai_lieu_ExportFile" + ExcelHelper.CreateSuffixFileName() +
                   ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Reports registrations currently on loan, built by GetFileExcelReaderBorrow from its own
        /// statistics query.
        /// </summary>
        [HttpPost("report-document-individual-borrow/export-file")]
        public async Task<IActionResult> ExportExcelByReaderBorrowExport([FromBody] ThongKeTongSoDKCBDangChoMuonQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _documentExportService.GetFileExcelReaderBorrow(applicationId ?? actor.ApplicationId, queryModel);
                memoryStream.Close();

                var fileName = "Bao_cao_thong_ke_DKCB_dang_muon_ExportFile" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Groups registrations by document type through GetFileExcelReaderTypedocs.
        /// </summary>
        [HttpPost("report-document-individual-typedocs/export-file")]
        public async Task<IActionResult> ExportExcelByReaderTypedocsExport([FromBody] DKCBDanhMucSoQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _documentExportService.GetFileExcelReaderTypedocs(applicationId ?? actor.ApplicationId,
                    queryModel);
                memoryStream.Close();

                var fileName = "Bao_cao_thong_ke_DKCB_theo_loai_tai_lieu_ExportFile" + ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Groups registrations by warehouse through GetFileExcelReaderWarehouse.
        /// </summary>
        [HttpPost("report-document-individual-warehouse/export-file")]
        public async Task<IActionResult> ExportExcelByReaderWarehouseExport([FromBody] DKCBTheoKhoQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _documentExportService.GetFileExcelReaderWarehouse(applicationId ?? actor.ApplicationId, queryModel);
                memoryStream.Close();

                var fileName = "Bao_cao_thong_ke_DKCB_theo_loai_kho_ExportFile" + ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Binds no request body, so the report is scoped only by the resolved application id.
        /// </summary>
        [HttpPost("report-document-most-circulated/export-file")]
        public async Task<IActionResult> ExportExcelByMostCirculatedExport()
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                // Only the application id is passed; there is no filter the caller can set for
                // this report.
                var memoryStream =
                    await _documentExportService.GetFileExcelMostCirculated(applicationId ?? actor.ApplicationId);
                memoryStream.Close();

                var fileName = "Bao_cao_tai_lieu_luu_thong_nhieu_nhat_ExportFile" +
                               ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Builds the not-circulated report from its own query model through
        /// GetFileExcelNotCirculated.
        /// </summary>
        [HttpPost("report-document-not-circulated/export-file")]
        public async Task<IActionResult> ExportExcelByNotCirculatedExport(
            [FromBody] ThongKeTaiLieuKhongLuuThongQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _documentExportService.GetFileExcelNotCirculated(applicationId ?? actor.ApplicationId,
                    queryModel);
                memoryStream.Close();

                var fileName = "Bao_cao_tai_lieu_khong_luu_thong_ExportFile" + ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }
        /// <summary>
        /// Most-read books by archive type use their own service rather than the shared document
        /// export service, and download under the generic ExportFile name.
        /// </summary>
        [HttpPost("report-most-read-book-by-archive-type/export-file")]
        public async Task<IActionResult> ExportExcelMostReadBookByArchiveType(
            [FromBody] ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var memoryStream = await _mostReadBookByArchiveTypeService.GetFileExcel(applicationId ?? actor.ApplicationId, queryModel);
                memoryStream.Close();

                var fileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }

        /// <summary>
        /// Import-warehouse report; shares its service and query model with the export-warehouse
        /// action below.
        /// </summary>
        [HttpPost("report-import-warehouse/export-file")]
        public async Task<IActionResult> ExportExcelByImportWarehouse(
            [FromBody] StockQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                // Overwrites whatever VoucherType the caller sent, so a body carrying stock-export
                // still produces the import report here.
                queryModel.VoucherType = "stock-import";

                var memoryStream = await _exportWarehoseService.GetFileExcel(applicationId ?? actor.ApplicationId, queryModel);
                memoryStream.Close();

                var fileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }

        /// <summary>
        /// Mirror of the import-warehouse action; only the forced voucher type differs.
        /// </summary>
        [HttpPost("report-export-warehouse/export-file")]
        public async Task<IActionResult> ExportExcelByExportWarehouse(
            [FromBody] StockQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                // Forces the export voucher type for the same reason, regardless of the body's
                // value.
                queryModel.VoucherType = "stock-export";

                var memoryStream = await _exportWarehoseService.GetFileExcel(applicationId ?? actor.ApplicationId, queryModel);
                memoryStream.Close();

                var fileName = "ExportFile" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }

        /// <summary>
        /// Category-management export: the category type comes from the query string while the
        /// filter comes from the JSON body.
        /// </summary>
        [HttpPost("category-management/export-file")]
        public async Task<IActionResult> ExporCategoryManagementExcel([FromQuery] string type, [FromBody] BaseCategoryQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                // No explicit Close here; the using declaration disposes the stream when the
                // lambda returns, after ToArray has already copied the bytes.
                using var memoryStream = await _categoryManagementService.GetFile(appId, type, queryModel);
                // The suffix keeps repeated exports from sharing one file name, unlike the
                // template below.
                var fileName = "quan_li_danh_muc" + ExcelHelper.CreateSuffixFileName() + ".xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }

        /// <summary>
        /// Downloads the blank import template; it takes no input, and the service call receives
        /// neither the application id nor a type.
        /// </summary>
        [HttpPost("category-management/export-template-file")]
        public async Task<IActionResult> ExporCategoryManagementTemplateExcel()
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                using var memoryStream = await _categoryManagementService.GetTemplateFile();
                // Fixed name with no suffix, so every template download arrives under the same
                // file name.
                var fileName = "quan_li_danh_muc.xlsx";

                return File(memoryStream.ToArray(), AddHeaderAndBuildContentType(), fileName);
            });

            return result;
        }

        /// <summary>
        /// Imports categories from an uploaded file sent as multipart form data, with the category
        /// type in the query string.
        /// </summary>
        [HttpPost("category-management/import-file")]
        public async Task<IActionResult> ReadDocumentDataFromExcel([FromQuery] string type, [FromForm] FileRequestModel model)
        {
            var result = await ExecuteFunction(async (actor, applicationId) =>
            {
                // The uploaded file, resolved application id, acting user and type all go to the
                // service, and its returned value becomes the action's result instead of a file
                // download.
                var numberDocument = await _categoryManagementService.ImportByFileExcel(applicationId ?? actor.ApplicationId, model.File, actor, type);
                return numberDocument;
            });

            return result;
        }
    }
}
