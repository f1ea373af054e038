/*
 * Produces stock voucher sheets. The import list is delegated to the export stock service with the
 * voucher type fixed. The two single-voucher exports each load one stock-export move, build its
 * rows with ExportStockService.Rows and write them under ExportStockService.Headers. The minutes
 * sheet is the detail sheet plus one row naming the actor.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SLibrary.ExcelFlow.Business.Stock;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business;

public interface IInventoryExportService
{
    Task<MemoryStream> GetFileExcelStockImport(Guid applicationId, StockMoveQueryModel queryModel);
    Task<MemoryStream> GetFileExcelStockExportDetail(Guid applicationId, Guid id);
    Task<MemoryStream> GetFileExcelBookExportMinutesDetail(Guid applicationId, Guid id, RequestUser actor);
}

public class InventoryExportService : IInventoryExportService
{
    private readonly PlatformDbContext _db;
    private readonly IExportStockService _exportStockService;

    public InventoryExportService(PlatformDbContext db, IExportStockService exportStockService)
    {
        _db = db;
        _exportStockService = exportStockService;
    }

    /// <summary>
    /// Copies the list filters into a StockQueryModel. The voucher type is set here, so a caller
    /// cannot ask for issue vouchers through this method.
    /// </summary>
    public Task<MemoryStream> GetFileExcelStockImport(Guid applicationId, StockMoveQueryModel queryModel) =>
        _exportStockService.GetFileExcel(applicationId, new StockQueryModel
        {
            VoucherType = "stock-import", TextSearch = queryModel.TextSearch, DateFrom = queryModel.DateFrom,
            DateTo = queryModel.DateTo, WarehouseId = queryModel.WarehouseId, PartnerId = queryModel.PartnerId
        });

    public async Task<MemoryStream> GetFileExcelStockExportDetail(Guid applicationId, Guid id)
    {
        var move = await FindStockExport(applicationId, id);
        // The rows come back as a list, which is what lets the minutes export below append its
        // signature row.
        var rows = await ExportStockService.Rows(_db, applicationId, new List<StockMoveEntity> { move });
        return ExcelHelper.WriteExcelTable($"Phiếu xuất kho {move.Code} ngày {move.Date:dd/MM/yyyy}", ExportStockService.Headers, rows);
    }

    public async Task<MemoryStream> GetFileExcelBookExportMinutesDetail(Guid applicationId, Guid id, RequestUser actor)
    {
        var move = await FindStockExport(applicationId, id);
        var rows = await ExportStockService.Rows(_db, applicationId, new List<StockMoveEntity> { move });
        // Blank first column, then the label and the actor's user name, falling back to the user
        // id as text when the name is null.
        rows.Add(new object?[] { null, "Người lập biên bản", actor.UserName ?? actor.UserId.ToString() });
        return ExcelHelper.WriteExcelTable($"Biên bản xuất sách số {move.Code} ngày {move.Date:dd/MM/yyyy}", ExportStockService.Headers, rows);
    }

    /// <summary>
    /// Throws when the id is unknown, belongs to another application or is not an issue voucher.
    /// </summary>
    private async Task<StockMoveEntity> FindStockExport(Guid applicationId, Guid id) =>
        await _db.StockMoves.FirstOrDefaultAsync(m => m.ApplicationId == applicationId && m.Id == id && m.VoucherType == "stock-export")
        ?? throw new ArgumentException($"Stock export voucher {id} was not found.");
}
