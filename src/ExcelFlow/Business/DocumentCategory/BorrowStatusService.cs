/*
 * Builds the loan-status sheet. One query joins borrow tickets to their lines, readers, copies and
 * the copies' parent documents. The text filter then runs in memory, and
 * DocumentExportService.Table numbers and writes the rows. Because the joins are inner joins, a
 * loan appears only if its reader, its copy and the copy's parent document all exist.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.Platform;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IBorrowStatusService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel);
}

/// <summary>Loans borrowed in the period (whole days) and their state.</summary>
public class BorrowStatusService(PlatformDbContext db) : IBorrowStatusService
{
    public async Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel)
    {
        // DateTo counts as a whole day. A DateTo of 14:00 on the 5th becomes an exclusive end at
        // midnight starting the 6th, so a loan borrowed at 23:59 on the 5th is kept. A missing
        // bound falls back to the DateTime extremes.
        var (start, end, now) = (queryModel.DateFrom?.Date ?? DateTime.MinValue, queryModel.DateTo?.Date.AddDays(1) ?? DateTime.MaxValue, DateTime.Now);
        var text = queryModel.TextSearch?.Trim() ?? "";
        // The status is chosen in order: a return date gives the returned label, otherwise a due
        // date before now gives the overdue label, otherwise the on-loan label. Only the first
        // four columns are searched: copy code, document name, reader code and reader name. An
        // empty search keeps every row.
        var rows = (await (
            from o in db.Orders
            join l in db.OrderLineItems on o.Id equals l.OrderId
            join r in db.ResPartners on o.PartnerId equals r.Id
            join c in db.Nodes on l.NodeId equals c.Id
            join d in db.Nodes on c.ParentId equals d.Id
            where o.ApplicationId == applicationId && o.Type == "borrow" && l.BorrowDate >= start && l.BorrowDate < end &&
                (queryModel.PartnerId == null || o.PartnerId == queryModel.PartnerId)
            orderby l.BorrowDate
            select new object?[] { c.Code, d.Name, r.Code, r.Name, l.BorrowDate, l.DueDate, l.ReturnDate,
                l.ReturnDate != null ? "Đã trả" : l.DueDate < now ? "Quá hạn" : "Đang mượn" }).ToListAsync())
            .Where(r => r.Take(4).Any(s => ((string?)s ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)));
        return DocumentExportService.Table("Báo cáo tình trạng mượn trả", "Số ĐKCB|Tên tài liệu|Mã bạn đọc|Tên bạn đọc|Ngày mượn|Hạn trả|Ngày trả|Tình trạng", rows, r => r);
    }
}
