/*
 * Exports stock vouchers of one voucher type as an Excel list, with one row per voucher line plus
 * a totals row. GetFileExcel narrows StockMoves by the query in the database, applies the text
 * search in memory and picks the title from the voucher type. Rows then loads the lines and the
 * supplier, warehouse and document names in batches and lays out the table in the column order of
 * Headers. Headers and Rows are static and take all their inputs as arguments, so they use none of
 * the service's state.
 */
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SWarehouse.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Stock;

public interface IExportStockService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, StockQueryModel queryModel);
}

/// <summary>The stock vouchers of one type that the query selects, one row per line, with totals.</summary>
public class ExportStockService : IExportStockService, DocumentCategory.IExportWarehouseService
{
    /// <summary>
    /// The nine headers follow the same order as the nine values Rows puts in each row array,
    /// including the totals row.
    /// </summary>
    internal static readonly string[] Headers =
        { "STT", "Số phiếu", "Ngày", "Nhà cung cấp", "Kho", "Tài liệu", "Số lượng", "Đơn giá", "Thành tiền" };

    private readonly PlatformDbContext _db;

    public ExportStockService(PlatformDbContext db)
    {
        _db = db;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, StockQueryModel queryModel)
    {
        var query = _db.StockMoves.Where(m => m.ApplicationId == applicationId && m.VoucherType == queryModel.VoucherType);
        if (queryModel.DateFrom != null) query = query.Where(m => m.Date >= queryModel.DateFrom);
        // The upper bound compares only the date part of Date, so a voucher at any time on DateTo
        // is kept; the lower bound compares the full value.
        if (queryModel.DateTo != null) query = query.Where(m => m.Date.Date <= queryModel.DateTo);
        if (queryModel.WarehouseId != null) query = query.Where(m => m.WarehouseId == queryModel.WarehouseId);
        if (queryModel.PartnerId != null) query = query.Where(m => m.PartnerId == queryModel.PartnerId);
        // The search text is trimmed, so an empty or whitespace-only search keeps every voucher.
        var text = queryModel.TextSearch?.Trim();
        // The text filter runs after ToListAsync, matching code or note with OrdinalIgnoreCase and
        // treating a null code or note as empty.
        var moves = (await query.ToListAsync())
            .Where(m => string.IsNullOrEmpty(text) ||
                        (m.Code ?? "").Contains(text, StringComparison.OrdinalIgnoreCase) ||
                        (m.Note ?? "").Contains(text, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // Only "stock-export" gives the export title; any other voucher type gets the import
        // title.
        var title = queryModel.VoucherType == "stock-export" ? "Danh sách phiếu xuất kho" : "Danh sách phiếu nhập kho";
        return ExcelHelper.WriteExcelTable(title, Headers, await Rows(_db, applicationId, moves));
    }

    /// <summary>The lines of the vouchers (by date and code, then document) with supplier, warehouse and document names, and a totals row.</summary>
    internal static async Task<List<object?[]>> Rows(PlatformDbContext db, Guid applicationId, List<StockMoveEntity> moves)
    {
        // Lines are looked up by the ids of the filtered vouchers. With no vouchers no lines are
        // found, and only the totals row, with zero sums, is returned.
        var moveIds = moves.Select(m => m.Id).ToList();
        var lines = await db.StockMoveLines.Where(l => moveIds.Contains(l.StockMoveId)).ToListAsync();
        var partnerIds = moves.Where(m => m.PartnerId != null).Select(m => m.PartnerId!.Value).Distinct().ToList();
        var partners = await db.ResPartners.Where(p => p.ApplicationId == applicationId && partnerIds.Contains(p.Id))
            .ToDictionaryAsync(p => p.Id, p => p.Name);
        // Every warehouse category of the application is loaded, not only the ones the vouchers
        // use.
        var warehouses = await db.BaseCategories.Where(c => c.ApplicationId == applicationId && c.GroupCode == "warehouse")
            .ToDictionaryAsync(c => c.Id, c => c.Name);
        // A document name falls back to the node code when Name is null. A line whose node is not
        // found shows a null document name.
        var nodeIds = lines.Select(l => l.NodeId).Distinct().ToList();
        var documents = await db.Nodes.Where(n => n.ApplicationId == applicationId && nodeIds.Contains(n.Id))
            .ToDictionaryAsync(n => n.Id, n => n.Name ?? n.Code);
        var rows = new List<object?[]>();
        // Vouchers are ordered by date and then code, and each voucher's lines by document name,
        // so the lines of one voucher stay together.
        foreach (var move in moves.OrderBy(m => m.Date).ThenBy(m => m.Code))
        {
            foreach (var line in lines.Where(l => l.StockMoveId == move.Id).OrderBy(l => documents.GetValueOrDefault(l.NodeId)))
            {
                // STT is rows.Count + 1, read before the add, so numbering runs 1, 2, 3 across all
                // vouchers. The amount is Quantity * Price; for example, 3 at 50000 gives 150000.
                rows.Add(new object?[]
                {
                    rows.Count + 1, move.Code, move.Date,
                    move.PartnerId != null ? partners.GetValueOrDefault(move.PartnerId.Value) : null,
                    move.WarehouseId != null ? warehouses.GetValueOrDefault(move.WarehouseId.Value) : null,
                    documents.GetValueOrDefault(line.NodeId), line.Quantity, line.Price, line.Quantity * line.Price
                });
            }
        }
        // The totals sum every loaded line; for example, lines of 3×50000 and 2×10000 give a
        // quantity of 5 and an amount of 170000.
        rows.Add(new object?[]
        {
            null, "Tổng cộng", null, null, null, null, lines.Sum(l => l.Quantity), null, lines.Sum(l => l.Quantity * l.Price)
        });
        return rows;
    }
}
