/*
 * Builds the Excel registers by fetching every row of a report list and writing it as one sheet.
 * Each public method first passes its query model through All, so the list comes back as one page
 * holding all rows. It then awaits the matching ILibraryReportService list and hands a title, a
 * pipe-separated header string and the Data rows to Sheet. Sheet turns each row into cell values
 * by reflection over the row type's public properties.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet;

namespace GALREVAN.SLibrary.ExcelFlow.Business.TrackingLog;

public interface ITrackingLogService
{
    Task<MemoryStream> GetFileExcelByReaderTypes(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel);
    Task<MemoryStream> GetFileExcelByIndividual(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel);
    Task<MemoryStream> GetFileExcelByMagazine(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel);
}

/// <summary>The registers of ILibraryReportService, all rows: a number, then the row's fields.</summary>
public class TrackingLogService(ILibraryReportService report) : ITrackingLogService
{
    public async Task<MemoryStream> GetFileExcelByReaderTypes(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel) =>
        Sheet("SỔ THEO DÕI MƯỢN THEO KIỂU BẠN ĐỌC", "Kiểu bạn đọc|Mã bạn đọc|Tên bạn đọc|Tên tài liệu|ĐKCB|Ngày mượn|Hạn trả|Ngày trả",
            (await report.GetListSoMuonTheoKieuBanDoc(applicationId, All(queryModel))).Data);

    public async Task<MemoryStream> GetFileExcelByIndividual(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel) =>
        Sheet("SỔ THEO DÕI CÁ BIỆT", "ĐKCB|Tên tài liệu|Tác giả|Nhà xuất bản|Năm xuất bản|Kho|Ngày nhập|Trạng thái",
            (await report.GetListSoTheoDoiCaBiet(applicationId, All(queryModel))).Data);

    public async Task<MemoryStream> GetFileExcelByMagazine(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel) =>
        Sheet("SỔ THEO DÕI BÁO, TẠP CHÍ", "Mã tài liệu|Tên báo, tạp chí|Nhà xuất bản|Năm xuất bản|Số bản|ĐKCB",
            (await report.GetListThongKeSoTheoDoiBaoTapChi(applicationId, All(queryModel))).Data);

    /// <summary>
    /// Changes the caller's model in place and returns that same instance. With
    /// LibraryReportService.Page, page 1 and size int.MaxValue give Skip(0).Take(int.MaxValue), so
    /// every filtered row is returned.
    /// </summary>
    private static T All<T>(T queryModel) where T : RegisterPageQueryModel
    {
        (queryModel.PageNumber, queryModel.PageSize) = (1, int.MaxValue);
        return queryModel;
    }

    /// <summary>
    /// Reflection runs once per row, and each cell is a property value as an object. The cell order
    /// is the order GetProperties returns, so the header string has to be written to match it.
    /// </summary>
    private static MemoryStream Sheet<T>(string title, string headers, List<T> rows) =>
        DocumentExportService.Table(title, headers, rows, r => typeof(T).GetProperties().Select(p => p.GetValue(r)).ToArray());
}
