/*
 * Exports the reader-service statistics from ILibraryStatisticService as an Excel table, with one
 * numbered row per reader type holding its reader, loan and return counts.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report;

public interface IReaderInformationServedService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTinhHinhPhucVuQueryModel queryModel);
}

public class ReaderInformationServedService : IReaderInformationServedService
{
    private readonly ILibraryStatisticService _statistic;

    public ReaderInformationServedService(ILibraryStatisticService statistic)
    {
        _statistic = statistic;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTinhHinhPhucVuQueryModel queryModel)
    {
        // The query model goes straight to the statistic service, which does the filtering, and
        // the rows keep its order.
        var rows = (await _statistic.GetListThongKeTinhHinhPhucVu(applicationId, queryModel)).Data;
        // The six headers must match the six values in each row array, in the same order.
        return ExcelHelper.WriteExcelTable("Báo cáo tình hình phục vụ bạn đọc", ["STT", "Mã loại bạn đọc", "Loại bạn đọc", "Số bạn đọc", "Số lượt mượn", "Số lượt trả"],
            rows.Select((r, i) => new object?[] { i + 1, r.Code, r.Name, r.ReaderCount, r.LoanCount, r.ReturnCount }));
    }
}
