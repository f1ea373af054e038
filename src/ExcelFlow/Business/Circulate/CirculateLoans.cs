using GALREVAN.FileManagementService.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.Platform;
using GALREVAN.ResContacts.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate;

/// <summary>One loan: a copy on a ticket, with its reader, the copy and the copy's document.</summary>
public record CirculateLoan(OrderEntity Order, OrderLineItemEntity Line, ResPartnerEntity? Reader, NodeEntity? Copy, NodeEntity? Document)
{
    public bool OnLoanAt(DateTime at) => Line.BorrowDate <= at && (Line.ReturnDate == null || Line.ReturnDate > at);

    /// <summary>The row of a loan report: number, reader, document and copy, then the report's own values.</summary>
    public IEnumerable<object?> Row(int index, params object?[] values) =>
        [index + 1, Reader?.Code, Reader?.Name, Document?.Name ?? Copy?.Name, Copy?.Code, .. values];
}

/// <summary>What the circulation reports share: tickets and loans of one application, readers, filters.</summary>
public static class CirculateLoans
{
    public static readonly string[] Headers = ["STT", "Mã bạn đọc", "Tên bạn đọc", "Tên tài liệu", "ĐKCB"];

    /// <summary>The application's tickets of the type (borrow tickets when none is given) and of the reader, if any.</summary>
    public static IQueryable<OrderEntity> Orders(PlatformDbContext db, Guid applicationId, string? type, Guid? partnerId)
    {
        var orderType = string.IsNullOrEmpty(type) ? "borrow" : type;
        return db.Orders.Where(o => o.ApplicationId == applicationId && o.Type == orderType &&
                                    (partnerId == null || o.PartnerId == partnerId));
    }

    public static Task<Dictionary<Guid, ResPartnerEntity>> Readers(PlatformDbContext db, Guid applicationId, IEnumerable<Guid> ids)
    {
        var idList = ids.Distinct().ToList();
        return db.ResPartners.Where(p => p.ApplicationId == applicationId && idList.Contains(p.Id)).ToDictionaryAsync(p => p.Id);
    }

    /// <summary>The loans of those tickets whose ticket, reader, copy or document matches the text, by borrow date.</summary>
    public static async Task<List<CirculateLoan>> Load(PlatformDbContext db, Guid applicationId, string? type, Guid? partnerId, string? textSearch)
    {
        var pairs = await (from o in Orders(db, applicationId, type, partnerId)
            join l in db.OrderLineItems on o.Id equals l.OrderId
            select new { o, l }).ToListAsync();
        var copies = await Nodes(db, applicationId, pairs.Select(p => p.l.NodeId));
        var documents = await Nodes(db, applicationId, copies.Values.Select(c => c.ParentId).OfType<Guid>());
        var readers = await Readers(db, applicationId, pairs.Select(p => p.o.PartnerId));
        return pairs.Select(p =>
            {
                var copy = copies.GetValueOrDefault(p.l.NodeId);
                var document = copy?.ParentId is Guid parentId ? documents.GetValueOrDefault(parentId) : null;
                return new CirculateLoan(p.o, p.l, readers.GetValueOrDefault(p.o.PartnerId), copy, document);
            })
            .Where(l => Matches(textSearch, l.Order.Code, l.Reader?.Code, l.Reader?.Name, l.Copy?.Code, l.Document?.Name))
            .OrderBy(l => l.Line.BorrowDate).ThenBy(l => l.Copy?.Code).ToList();
    }

    public static bool Matches(string? textSearch, params string?[] values) =>
        string.IsNullOrWhiteSpace(textSearch) ||
        values.Any(v => v != null && v.Contains(textSearch.Trim(), StringComparison.OrdinalIgnoreCase));

    public static bool InPeriod(DateTime? date, DateTime? dateFrom, DateTime? dateTo) =>
        date != null && (dateFrom == null || date >= dateFrom) && (dateTo == null || date?.Date <= dateTo);

    private static Task<Dictionary<Guid, NodeEntity>> Nodes(PlatformDbContext db, Guid applicationId, IEnumerable<Guid> ids)
    {
        var idList = ids.Distinct().ToList();
        return db.Nodes.Where(n => n.ApplicationId == applicationId && idList.Contains(n.Id)).ToDictionaryAsync(n => n.Id);
    }
}
