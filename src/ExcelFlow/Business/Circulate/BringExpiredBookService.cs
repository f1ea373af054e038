/*
 * Exports two loan reports from CirculateLoans data: loans made in a period with their due dates,
 * and loans overdue at a cut-off time with the number of days each is overdue.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate;

public interface IBringExpiredBookService
{
    Task<MemoryStream> GetFileExcelBringBook(Guid applicationId, OrderLineItemQueryModel queryModel);
    Task<MemoryStream> GetFileExcelExpiredBook(Guid applicationId, OrderLineItemQueryModel queryModel);
}

public class BringExpiredBookService : IBringExpiredBookService
{
    private readonly PlatformDbContext _db;

    public BringExpiredBookService(PlatformDbContext db)
    {
        _db = db;
    }

    /// <summary>The loans made in the period.</summary>
    public async Task<MemoryStream> GetFileExcelBringBook(Guid applicationId, OrderLineItemQueryModel queryModel)
    {
        var loans = (await CirculateLoans.Load(_db, applicationId, null, queryModel.PartnerId, queryModel.TextSearch))
            .Where(l => CirculateLoans.InPeriod(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo)).ToList();
        return ExcelHelper.WriteExcelTable("Báo cáo sách mượn", [.. CirculateLoans.Headers, "Ngày mượn", "Hạn trả"],
            loans.Select((l, i) => l.Row(i, l.Line.BorrowDate, l.Line.DueDate)));
    }

    /// <summary>The loans past their due date and not returned at DateTo (now when none), due since DateFrom if given.</summary>
    public async Task<MemoryStream> GetFileExcelExpiredBook(Guid applicationId, OrderLineItemQueryModel queryModel)
    {
        // The cut-off is DateTo exactly as given, not the end of that day, or the current time
        // when DateTo is absent.
        var at = queryModel.DateTo ?? DateTime.Now;
        // A loan counts as overdue when it was due before the cut-off and had not been returned by
        // then, so a loan returned after the cut-off still appears. DateFrom bounds the due date,
        // and a null due date fails the comparison and drops the loan.
        var loans = (await CirculateLoans.Load(_db, applicationId, null, queryModel.PartnerId, queryModel.TextSearch))
            .Where(l => l.Line.DueDate < at && (l.Line.ReturnDate == null || l.Line.ReturnDate > at) &&
                        (queryModel.DateFrom == null || l.Line.DueDate >= queryModel.DateFrom))
            .OrderBy(l => l.Line.DueDate).ToList();
        // Overdue days are rounded up, so a loan due 1.2 days before the cut-off shows 2; the
        // title shows the formatted cut-off.
        return ExcelHelper.WriteExcelTable($"Báo cáo sách quá hạn đến ngày {ExcelHelper.FormatValue(at)}",
            [.. CirculateLoans.Headers, "Ngày mượn", "Hạn trả", "Số ngày quá hạn"],
            loans.Select((l, i) => l.Row(i, l.Line.BorrowDate, l.Line.DueDate, (int)Math.Ceiling((at - l.Line.DueDate!.Value).TotalDays))));
    }
}
