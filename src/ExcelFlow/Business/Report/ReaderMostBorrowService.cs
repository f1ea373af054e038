/*
 * Ranks readers by how many order lines their orders hold and exports the ranking to Excel. Counts
 * are grouped in the database, the readers are then fetched in one batch through
 * CirculateLoans.Readers, and the sorting happens in memory.
 */
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Circulate;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report;

public interface IReaderMostBorrowService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId);
}

public class ReaderMostBorrowService : IReaderMostBorrowService
{
    private readonly PlatformDbContext _db;

    public ReaderMostBorrowService(PlatformDbContext db)
    {
        _db = db;
    }

    /// <summary>The readers by their number of loans, most first.</summary>
    public async Task<MemoryStream> GetFileExcel(Guid applicationId)
    {
        // Orders gets null for both filter arguments, and each joined order line counts as one
        // loan for the order's partner.
        var counts = await (from o in CirculateLoans.Orders(_db, applicationId, null, null)
            join l in _db.OrderLineItems on o.Id equals l.OrderId
            group l by o.PartnerId into g
            select new { g.Key, Count = g.Count() }).ToListAsync();
        // A partner with no reader entry still gets a row, with a blank code and name, because
        // GetValueOrDefault returns null for it.
        var readers = await CirculateLoans.Readers(_db, applicationId, counts.Select(c => c.Key));
        // Ties on count are broken by reader code, and numbering follows the sorted order, so row
        // 1 has the most loans.
        return ExcelHelper.WriteExcelTable("Báo cáo bạn đọc mượn nhiều nhất", ["STT", "Mã bạn đọc", "Tên bạn đọc", "Số lượt mượn"],
            counts.OrderByDescending(c => c.Count).ThenBy(c => readers.GetValueOrDefault(c.Key)?.Code)
                .Select((c, i) => new object?[] { i + 1, readers.GetValueOrDefault(c.Key)?.Code, readers.GetValueOrDefault(c.Key)?.Name, c.Count }));
    }
}
