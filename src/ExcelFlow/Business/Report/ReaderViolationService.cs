/*
 * Lists one type of payment for an application as an Excel report that ends in a totals row.
 * Payments are filtered by type and partner in the database and their readers are fetched in one
 * batch. The period filter, text filter and date ordering then run in memory.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Circulate;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report;

public interface IReaderViolationService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, OrderPaymentQueryModel queryModel);
}

public class ReaderViolationService : IReaderViolationService
{
    private readonly PlatformDbContext _db;

    public ReaderViolationService(PlatformDbContext db)
    {
        _db = db;
    }

    /// <summary>The fines (or payments of the query's type) made in the period, with their total.</summary>
    public async Task<MemoryStream> GetFileExcel(Guid applicationId, OrderPaymentQueryModel queryModel)
    {
        // A null or empty type falls back to "fine", so when no type is given only fine payments
        // are listed.
        var type = string.IsNullOrEmpty(queryModel.Type) ? "fine" : queryModel.Type;
        var payments = await _db.OrderPayments.Where(p => p.ApplicationId == applicationId && p.Type == type &&
            (queryModel.PartnerId == null || p.PartnerId == queryModel.PartnerId)).ToListAsync();
        // Readers are looked up by partner id. A payment whose partner has no reader entry keeps a
        // blank code and name.
        var readers = await CirculateLoans.Readers(_db, applicationId, payments.Select(p => p.PartnerId));
        // The text search checks the reader code, the reader name and the payment reason, so it
        // can only run after the reader lookup.
        var rows = payments.Select(p => (Payment: p, Reader: readers.GetValueOrDefault(p.PartnerId)))
            .Where(t => CirculateLoans.InPeriod(t.Payment.CreatedOnDate, queryModel.DateFrom, queryModel.DateTo) &&
                        CirculateLoans.Matches(queryModel.TextSearch, t.Reader?.Code, t.Reader?.Name, t.Payment.Reason))
            .OrderBy(t => t.Payment.CreatedOnDate).ToList();
        // The last row puts "Tổng cộng" in the code column and sums Amount over the filtered rows
        // only; for example, amounts 20000 and 30000 give 50000.
        return ExcelHelper.WriteExcelTable("Báo cáo độc giả vi phạm", ["STT", "Mã bạn đọc", "Tên bạn đọc", "Ngày", "Lý do", "Số tiền"],
            rows.Select((t, i) => new object?[] { i + 1, t.Reader?.Code, t.Reader?.Name, t.Payment.CreatedOnDate, t.Payment.Reason, t.Payment.Amount })
                .Append([null, "Tổng cộng", null, null, null, rows.Sum(t => t.Payment.Amount)]));
    }
}
