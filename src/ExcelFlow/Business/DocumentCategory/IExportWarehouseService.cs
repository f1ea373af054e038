/*
 * Declares the stock voucher sheet export, which takes its filters from a StockQueryModel.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Model;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

/// <summary>Served by ExportStockService.</summary>
public interface IExportWarehouseService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, StockQueryModel queryModel);
}
