using GALREVAN.SLibrary.ExcelFlow.Business.Model;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

/// <summary>The stock vouchers of the type the action sets; served by ExportStockService.</summary>
public interface IExportWarehouseService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, StockQueryModel queryModel);
}
