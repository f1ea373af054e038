/*
 * Exports the number of readers issued cards, grouped by reader type, from
 * ILibraryStatisticService as a numbered Excel table.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report;

public interface IReaderQuantityUserService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSoLuongDocGiaCapTheQueryModel queryModel);
}

public class ReaderQuantityUserService : IReaderQuantityUserService
{
    private readonly ILibraryStatisticService _statistic;

    public ReaderQuantityUserService(ILibraryStatisticService statistic)
    {
        _statistic = statistic;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSoLuongDocGiaCapTheQueryModel queryModel)
    {
        // Filtering by the query model is done by the statistic service; this method only shapes
        // the rows.
        var rows = (await _statistic.GetListThongKeSoLuongDocGiaCapThe(applicationId, queryModel)).Data;
        // Each row gives the reader-type code, name and quantity after a number that starts at 1.
        return ExcelHelper.WriteExcelTable("Báo cáo số lượng độc giả cấp thẻ", ["STT", "Mã loại bạn đọc", "Loại bạn đọc", "Số lượng cấp thẻ"],
            rows.Select((r, i) => new object?[] { i + 1, r.Code, r.Name, r.Quantity }));
    }
}
