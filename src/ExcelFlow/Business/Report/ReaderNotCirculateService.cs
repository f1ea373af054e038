/*
 * Exports the readers that ILibraryStatisticService reports as not circulating, one numbered Excel
 * row per reader, with reader type, card type, card dates and contact details.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report;

public interface IReaderNotCirculateService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId);
}

public class ReaderNotCirculateService : IReaderNotCirculateService
{
    private readonly ILibraryStatisticService _statistic;

    public ReaderNotCirculateService(ILibraryStatisticService statistic)
    {
        _statistic = statistic;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId)
    {
        // No query model is taken, so the only filter applied here is the application id.
        var rows = (await _statistic.GetListThongKeBanDocKhongLuuThong(applicationId)).Data;
        // The nine headers pair with the nine values in each row, and numbering begins at 1.
        return ExcelHelper.WriteExcelTable("Báo cáo bạn đọc không lưu thông", ["STT", "Mã bạn đọc", "Tên bạn đọc", "Loại bạn đọc", "Loại thẻ", "Ngày cấp thẻ", "Ngày hết hạn", "Điện thoại", "Email"],
            rows.Select((r, i) => new object?[] { i + 1, r.ReaderCode, r.ReaderName, r.ReaderTypeName, r.CardTypeName, r.CardIssueDate, r.CardExpiryDate, r.Phone, r.Email }));
    }
}
