/*
 * Exports two circulation sheets: tickets created in a period with their reader and copy count,
 * and loans returned in a period with their borrow and return dates. Both take the order type and
 * reader from the query, load the data, and then apply the period in memory.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate;

public interface IBorrowTicketService
{
    Task<MemoryStream> GetFileExcelBorrowTicket(Guid applicationId, BaseOrderQueryModel queryModel);
    Task<MemoryStream> GetFileExcelHistoryBorrow(Guid applicationId, BaseOrderQueryModel queryModel);
}

public class BorrowTicketService : IBorrowTicketService
{
    private readonly PlatformDbContext _db;

    public BorrowTicketService(PlatformDbContext db)
    {
        _db = db;
    }

    /// <summary>The tickets made in the period, with their reader and number of copies.</summary>
    public async Task<MemoryStream> GetFileExcelBorrowTicket(Guid applicationId, BaseOrderQueryModel queryModel)
    {
        // Orders are loaded first and then filtered by creation date in memory through InPeriod.
        var orders = (await CirculateLoans.Orders(_db, applicationId, queryModel.Type, queryModel.PartnerId).ToListAsync())
            .Where(o => CirculateLoans.InPeriod(o.CreatedOnDate, queryModel.DateFrom, queryModel.DateTo)).ToList();
        // Readers are fetched once for all the orders' partners.
        var readers = await CirculateLoans.Readers(_db, applicationId, orders.Select(o => o.PartnerId));
        var ids = orders.Select(o => o.Id).ToList();
        // Line counts are grouped per order in the database; an order without lines shows 0
        // through GetValueOrDefault.
        var copies = await _db.OrderLineItems.Where(l => ids.Contains(l.OrderId)).GroupBy(l => l.OrderId)
            .Select(g => new { g.Key, Count = g.Count() }).ToDictionaryAsync(g => g.Key, g => g.Count);
        // The text search is matched against the ticket code and the reader's code and name once
        // readers are known, and rows are numbered after sorting by creation date.
        var rows = orders
            .Select(o => (Order: o, Reader: readers.GetValueOrDefault(o.PartnerId)))
            .Where(t => CirculateLoans.Matches(queryModel.TextSearch, t.Order.Code, t.Reader?.Code, t.Reader?.Name))
            .OrderBy(t => t.Order.CreatedOnDate)
            .Select((t, i) => new object?[]
                { i + 1, t.Order.Code, t.Reader?.Code, t.Reader?.Name, t.Order.CreatedOnDate, copies.GetValueOrDefault(t.Order.Id) });
        return ExcelHelper.WriteExcelTable("Báo cáo phiếu mượn",
            ["STT", "Mã phiếu", "Mã bạn đọc", "Tên bạn đọc", "Ngày lập", "Số bản mượn"], rows);
    }

    /// <summary>The loans returned in the period, with borrow and return dates.</summary>
    public async Task<MemoryStream> GetFileExcelHistoryBorrow(Guid applicationId, BaseOrderQueryModel queryModel)
    {
        // Only loans whose return date falls in the period are kept, ordered by return date.
        var loans = (await CirculateLoans.Load(_db, applicationId, queryModel.Type, queryModel.PartnerId, queryModel.TextSearch))
            .Where(l => CirculateLoans.InPeriod(l.Line.ReturnDate, queryModel.DateFrom, queryModel.DateTo))
            .OrderBy(l => l.Line.ReturnDate).ToList();
        return ExcelHelper.WriteExcelTable("Lịch sử mượn trả", [.. CirculateLoans.Headers, "Ngày mượn", "Ngày trả"],
            loans.Select((l, i) => l.Row(i, l.Line.BorrowDate, l.Line.ReturnDate)));
    }
}
