using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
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

/// <summary>The registers of ILibraryReportService, all rows: a number, then each row's fields in order.</summary>
public class TrackingLogService : ITrackingLogService
{
    private readonly ILibraryReportService _report;

    public TrackingLogService(ILibraryReportService report)
    {
        _report = report;
    }

    public async Task<MemoryStream> GetFileExcelByReaderTypes(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel) =>
        Sheet("SỔ THEO DÕI MƯỢN THEO KIỂU BẠN ĐỌC", ["Kiểu bạn đọc", "Mã bạn đọc", "Tên bạn đọc", "Tên tài liệu", "ĐKCB", "Ngày mượn", "Hạn trả", "Ngày trả"],
            (await _report.GetListSoMuonTheoKieuBanDoc(applicationId, All(queryModel))).Data);

    public async Task<MemoryStream> GetFileExcelByIndividual(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel) =>
        Sheet("SỔ THEO DÕI CÁ BIỆT", ["ĐKCB", "Tên tài liệu", "Tác giả", "Nhà xuất bản", "Năm xuất bản", "Kho", "Ngày nhập", "Trạng thái"],
            (await _report.GetListSoTheoDoiCaBiet(applicationId, All(queryModel))).Data);

    public async Task<MemoryStream> GetFileExcelByMagazine(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel) =>
        Sheet("SỔ THEO DÕI BÁO, TẠP CHÍ", ["Mã tài liệu", "Tên báo, tạp chí", "Nhà xuất bản", "Năm xuất bản", "Số bản", "ĐKCB"],
            (await _report.GetListThongKeSoTheoDoiBaoTapChi(applicationId, All(queryModel))).Data);

    private static T All<T>(T queryModel) where T : RegisterPageQueryModel
    {
        (queryModel.PageNumber, queryModel.PageSize) = (1, int.MaxValue);
        return queryModel;
    }

    private static MemoryStream Sheet<T>(string title, string[] headers, List<T> rows) =>
        ExcelHelper.WriteExcelTable(title, ["STT", .. headers],
            rows.Select((r, i) => typeof(T).GetProperties().Select(p => p.GetValue(r)).Prepend(i + 1)));
}
