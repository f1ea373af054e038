using GALREVAN.OrderService.Business;
using GALREVAN.Platform;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IBorrowStatusService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel);
}

/// <summary>The loans borrowed in the period (whole days), each copy with its state: returned, overdue or on loan.</summary>
public class BorrowStatusService : IBorrowStatusService
{
    private readonly PlatformDbContext _db;

    public BorrowStatusService(PlatformDbContext db)
    {
        _db = db;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel)
    {
        var (start, end) = (queryModel.DateFrom?.Date ?? DateTime.MinValue, queryModel.DateTo?.Date.AddDays(1) ?? DateTime.MaxValue);
        var loans = await (from o in _db.Orders
                           join l in _db.OrderLineItems on o.Id equals l.OrderId
                           where o.ApplicationId == applicationId && o.Type == "borrow" && l.BorrowDate >= start && l.BorrowDate < end &&
                                 (queryModel.PartnerId == null || o.PartnerId == queryModel.PartnerId)
                           orderby l.BorrowDate
                           select new { Line = l, o.PartnerId }).ToListAsync();
        var nodes = await _db.Nodes.Where(n => n.ApplicationId == applicationId && (n.Type == "document" || n.Type == "individual")).ToDictionaryAsync(n => n.Id);
        var readers = await _db.ResPartners.Where(p => p.ApplicationId == applicationId).ToDictionaryAsync(p => p.Id);
        var text = queryModel.TextSearch?.Trim() ?? "";
        var now = DateTime.Now;
        var rows = loans.Select(x =>
        {
            var copy = nodes.GetValueOrDefault(x.Line.NodeId);
            var document = copy?.ParentId is Guid id ? nodes.GetValueOrDefault(id) : null;
            var reader = readers.GetValueOrDefault(x.PartnerId);
            var l = x.Line;
            return new object?[] { copy?.Code, document?.Name ?? copy?.Name, reader?.Code, reader?.Name, l.BorrowDate, l.DueDate, l.ReturnDate,
                l.ReturnDate != null ? "Đã trả" : l.DueDate < now ? "Quá hạn" : "Đang mượn" };
        }).Where(r => r.Take(4).Any(s => ((string?)s ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)));
        return DocumentExportService.Table("Báo cáo tình trạng mượn trả", "Số ĐKCB|Tên tài liệu|Mã bạn đọc|Tên bạn đọc|Ngày mượn|Hạn trả|Ngày trả|Tình trạng", rows, r => r);
    }
}
