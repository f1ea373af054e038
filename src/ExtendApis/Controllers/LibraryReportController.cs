using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Business;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExcelFlow.Apis.Controller;

using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.OrderService.Business;
using GALREVAN.FileManagementService.Models;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Contract;

namespace GALREVAN.SLibrary.ExtendApis.Controllers;

/// <summary>
/// Report endpoints live under the versioned "report" route. Each action goes through
/// ExecuteFunction from the base controller, which provides the caller and the optional application
/// id to the handler.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("v{api-version:apiVersion}/report")]
public class LibraryReportController : ExcelFollowController
{
    /// <summary>
    /// Collection lists, loan statistics and tracking registers come from this service. Contract
    /// exports for a plan use _libraryContract instead.
    /// </summary>
    private readonly ILibraryReportService _libraryReportService;
    private readonly ILibraryContract _libraryContract;

    /// <summary>
    /// Request handling and logging are passed to the base controller. The two library services are
    /// kept for the report actions below.
    /// </summary>
    public LibraryReportController(
        ILibraryReportService libraryReportService,
        ILibraryContract libraryContract,
        IHttpRequestHelper httpRequestHelper,
        ILogger<LibraryReportController> logger
       ) : base(httpRequestHelper, logger)
    {
        _libraryReportService = libraryReportService;
        _libraryContract = libraryContract;
    }

    /// <summary>
    /// Lấy DS thống kê số kiểu bạn đọc
    /// </summary>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    /// <response code="400">Thông tin chưa chính xác</response>  
    /// <response code="401">Chưa xác thực user không thể truy cập</response>  
    /// <response code="403">Chưa xác thực user không thể truy cập</response>    
    [ProducesResponseType(typeof(ResponsePagination<BaoCaoSoMuonTheoKieuBanDocResponseModel>), 200)]
    [HttpPost("bao-cao-so-muon-theo-kieu-ban-doc")]
    [Obsolete("Legacy statistical report API.")]
    public async Task<IActionResult> GetAllTaskStatisticsByStatus([FromBody] BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel)
    {
        // The paged result from the service is returned as it is, and the base controller turns it
        // into the response.
        return await ExecuteFunction(
                   async (actor, applicationId) =>
                   {
                       // An application id passed in with the request takes priority. The caller's
                       // own ApplicationId is used only when that id is null, so every report is
                       // scoped to one application.
                       var pagination = await _libraryReportService.GetListSoMuonTheoKieuBanDoc(applicationId ?? actor.ApplicationId, queryModel);
                       return pagination;
                   });
    }

    /// <summary>
    /// Lấy DS thống kê số theo dõi cá biệt
    /// </summary>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    /// <response code="400">Thông tin chưa chính xác</response>  
    /// <response code="401">Chưa xác thực user không thể truy cập</response>  
    /// <response code="403">Chưa xác thực user không thể truy cập</response>    
    [ProducesResponseType(typeof(ResponsePagination<SoTheoDoiCaBietETL>), 200)]
    [HttpPost("so-theo-doi-ca-biet")]
    [Obsolete("Legacy statistical report API.")]
    public async Task<IActionResult> GetAllThongKeSoTheoDoiCaBiet([FromBody] ThongKeSoTheoDoiCaBietQueryModel queryModel)
    {
        return await ExecuteFunction(
                   async (actor, applicationId) =>
                   {
                       var pagination = await _libraryReportService.GetListSoTheoDoiCaBiet(applicationId ?? actor.ApplicationId, queryModel);
                       return pagination;
                   });
    }

    /// <summary>
    /// Xuất file Excel
    /// </summary>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    /// <response code="400">Thông tin chưa chính xác</response>  
    /// <response code="401">Chưa xác thực user không thể truy cập</response>  
    /// <response code="403">Chưa xác thực user không thể truy cập</response>    
    [HttpPost("danh-sach-bo-suu-tap-excel")]
    [Obsolete("Legacy statistical report API.")]
    public async Task<IActionResult> ExportFileExcelNetRecord([FromBody] NodeQueryModel queryModel)
    {
        return await ExecuteFunction(
                   async (actor, applicationId) =>
                   {
                       var stream = await _libraryReportService.ExportFileExcelFileNetRecored(applicationId ?? actor.ApplicationId, queryModel);

                       // The stream is closed before its bytes are read. ToArray on a MemoryStream
                       // still returns the whole buffer after Close, so this order works only
                       // while the service returns that type; a stream that drops its data on
                       // close would fail here.
                       stream.Close();
                       // The suffix from ExcelHelper is put between the base name and the
                       // extension, so the extension stays last and the browser sees a file ending
                       // in .xlsx.
                       var fileName = "Danh_sach_bo_suu_tap" + ExcelHelper.CreateSuffixFileName() + ".xlsx";
                       return File(stream.ToArray(), AddHeaderAndBuildContentType(), fileName);
                   });
    }

    /// <summary>
    /// Xuất file Word
    /// </summary>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    /// <response code="400">Thông tin chưa chính xác</response>  
    /// <response code="401">Chưa xác thực user không thể truy cập</response>  
    /// <response code="403">Chưa xác thực user không thể truy cập</response>    
    [HttpPost("danh-sach-bo-suu-tap-word")]
    [Obsolete("Legacy statistical report API.")]
    public async Task<IActionResult> ExportFileWordNetRecord([FromBody] NodeQueryModel queryModel)
    {
        return await ExecuteFunction(
                   async (actor, applicationId) =>
                   {
                       var stream = await _libraryReportService.ExportFileWordFileNetRecored(applicationId ?? actor.ApplicationId, queryModel);

                       // The stream is closed before ToArray is called, as in the Excel export.
                       // This depends on the returned stream still giving up its bytes after
                       // Close.
                       stream.Close();
                       // The same base name and suffix helper as the Excel export are used here;
                       // only the extension differs.
                       var fileName = "Danh_sach_bo_suu_tap" + ExcelHelper.CreateSuffixFileName() + ".docx";
                       return File(stream.ToArray(), AddHeaderAndBuildContentType(), fileName);
                   });
    }

    /// <summary>
    /// Lấy DS thống kê số theo dõi bao tạp chí
    /// </summary>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    /// <response code="400">Thông tin chưa chính xác</response>  
    /// <response code="401">Chưa xác thực user không thể truy cập</response>  
    /// <response code="403">Chưa xác thực user không thể truy cập</response>    
    [ProducesResponseType(typeof(ResponsePagination<SoTheoDoiBaoTapChiResponseModel>), 200)]
    [HttpPost("so-theo-doi-bao-tap-chi")]
    [Obsolete("Legacy statistical report API.")]
    public async Task<IActionResult> GetAllThongKeSoTheoDoiBaoTapChi([FromBody] SoTheoDoiBaoTapChiQueryModel queryModel)
    {
        return await ExecuteFunction(
                   async (actor, applicationId) =>
                   {
                       var pagination = await _libraryReportService.GetListThongKeSoTheoDoiBaoTapChi(applicationId ?? actor.ApplicationId, queryModel);
                       return pagination;
                   });
    }


    /// <summary>
    /// Xuất file báo cáo lượt mượn tài liệu 
    /// </summary>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    /// <response code="400">Thông tin chưa chính xác</response>  
    /// <response code="401">Chưa xác thực user không thể truy cập</response>  
    /// <response code="403">Chưa xác thực user không thể truy cập</response>    
    [ProducesResponseType(typeof(ResponsePagination<SoTheoDoiBaoTapChiResponseModel>), 200)]
    [HttpPost("bao-cao-luot-muon-tai-lieu")]
    [Obsolete("Legacy statistical report API.")]
    public async Task<IActionResult> GetFileBaoCaoLuotMuonTaiLieu([FromBody] OrderLineItemQueryModel queryModel)
    {
        return await ExecuteFunction(
                   async (actor, applicationId) =>
                   {
                       // The same application id fallback is applied once and stored, so the
                       // service call below uses exactly that value.
                       var applicationUsed = applicationId ?? actor.ApplicationId;
                       var FileExcel = await _libraryReportService.GetFileExcelNumberOfDocumentLoans(applicationUsed, queryModel);
                       var data = FileExcel;
                       // This download name is fixed, so repeated exports all download under the
                       // same file name.
                       var fileName = "Bao-cao-luot-muon-tai-lieu.xlsx";
                       return File(data.ToArray(), AddHeaderAndBuildContentType(), fileName);
                   });
    }

    /// <summary>
    /// Xuất file danh sách hợp đồng trong một kế hoạch
    /// </summary>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    /// <response code="400">Thông tin chưa chính xác</response>  
    /// <response code="401">Chưa xác thực user không thể truy cập</response>  
    /// <response code="403">Chưa xác thực user không thể truy cập</response>    
    [ProducesResponseType(typeof(ResponsePagination<SoTheoDoiBaoTapChiResponseModel>), 200)]
    [HttpPost("danh-sach-hop-dong-trong-mot-ke-hoach-excel")]
    [Obsolete("Legacy statistical report API.")]
    public async Task<IActionResult> GetFileDanhSachHopDongTrongMotKeHoach([FromBody] NodeQueryModel queryModel)
    {
        return await ExecuteFunction(
                   async (actor, applicationId) =>
                   {
                       // The application id is resolved here and used only to scope the contract
                       // export below.
                       var applicationUsed = applicationId ?? actor.ApplicationId;
                       // Contract exports use the contract service, not the report service, even
                       // though the route sits under "report".
                       var FileExcel = await _libraryContract.GetFileExcelContract(applicationUsed, queryModel);
                       var data = FileExcel;
                       // The download name is fixed, so every export of this plan list gets the
                       // same file name.
                       var fileName = "Danh-sach-hop-dong-trong-mot-ke-hoach.xlsx";
                       return File(data.ToArray(), AddHeaderAndBuildContentType(), fileName);
                   });
    }

    /// <summary>
    /// Xuất file danh sách hợp đồng trong một kế hoạch
    /// </summary>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    /// <response code="400">Thông tin chưa chính xác</response>  
    /// <response code="401">Chưa xác thực user không thể truy cập</response>  
    /// <response code="403">Chưa xác thực user không thể truy cập</response>    
    [ProducesResponseType(typeof(ResponsePagination<SoTheoDoiBaoTapChiResponseModel>), 200)]
    [HttpPost("danh-sach-hop-dong-trong-mot-ke-hoach-word")]
    [Obsolete("Legacy statistical report API.")]
    public async Task<IActionResult> GetFileDanhSachHopDongTrongMotKeHoachWord([FromBody] NodeQueryModel queryModel)
    {
        return await ExecuteFunction(
                   async (actor, applicationId) =>
                   {
                       var applicationUsed = applicationId ?? actor.ApplicationId;
                       var FileExcel = await _libraryContract.GetFileWordContract(applicationUsed, queryModel);
                       var data = FileExcel;
                       // This uses the same fixed base name as the Excel variant, so the two
                       // downloads differ only by their extension.
                       var fileName = "Danh-sach-hop-dong-trong-mot-ke-hoach.docx";
                       return File(data.ToArray(), AddHeaderAndBuildContentType(), fileName);
                   });
    }
}
