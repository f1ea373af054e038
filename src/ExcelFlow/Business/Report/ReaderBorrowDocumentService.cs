/*
 * Builds an Excel report of loans not yet returned whose borrow date falls in the query period,
 * sorted by reader code. Loans come from CirculateLoans with the query's type, partner and text
 * filters, are narrowed in memory, and are written through ExcelHelper.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Circulate;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report;

public interface IReaderBorrowDocumentService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, BaseOrderQueryModel queryModel);
}

public class ReaderBorrowDocumentService : IReaderBorrowDocumentService
{
    private readonly PlatformDbContext _db;

    public ReaderBorrowDocumentService(PlatformDbContext db)
    {
        _db = db;
    }

    /// <summary>The copies borrowed in the period and not yet returned, by reader.</summary>
    public async Task<MemoryStream> GetFileExcel(Guid applicationId, BaseOrderQueryModel queryModel)
    {
        // The return-date and period checks run in memory after Load, so every loan that matches
        // type, partner and text is loaded first; loans with a null reader sort first.
        var loans = (await CirculateLoans.Load(_db, applicationId, queryModel.Type, queryModel.PartnerId, queryModel.TextSearch))
            .Where(l => l.Line.ReturnDate == null && CirculateLoans.InPeriod(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo))
            .OrderBy(l => l.Reader?.Code).ToList();
        // The two headers added after CirculateLoans.Headers name the borrow and due dates passed
        // to Row, alongside the row's zero-based index.
        return ExcelHelper.WriteExcelTable("Báo cáo độc giả đang mượn sách", [.. CirculateLoans.Headers, "Ngày mượn", "Hạn trả"],
            loans.Select((l, i) => l.Row(i, l.Line.BorrowDate, l.Line.DueDate)));
    }
}
