/*
 * Exports the deposit and fine statistics from ILibraryStatisticService as an Excel table, with
 * one numbered row per reader holding deposit, fine and total amounts.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report;

public interface IReaderDepositOrFineService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTienCocPhatQueryModel queryModel);
}

public class ReaderDepositOrFineService : IReaderDepositOrFineService
{
    private readonly ILibraryStatisticService _statistic;

    public ReaderDepositOrFineService(ILibraryStatisticService statistic)
    {
        _statistic = statistic;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTienCocPhatQueryModel queryModel)
    {
        // Rows keep the order the statistic service returns them in; nothing is sorted or filtered
        // here.
        var rows = (await _statistic.GetListThongKeTienCocPhat(applicationId, queryModel)).Data;
        // Row numbers are the Select index plus one, and the total is copied from TotalAmount, not
        // recomputed here.
        return ExcelHelper.WriteExcelTable("Báo cáo tiền cọc, tiền phạt", ["STT", "Mã bạn đọc", "Tên bạn đọc", "Tiền cọc", "Tiền phạt", "Tổng tiền"],
            rows.Select((r, i) => new object?[] { i + 1, r.ReaderCode, r.ReaderName, r.DepositAmount, r.FineAmount, r.TotalAmount }));
    }
}
