/*
 * Filters for a stock voucher sheet: the voucher type plus search text, date range, warehouse and
 * partner.
 */
namespace GALREVAN.SLibrary.ExcelFlow.Business.Model;

public class StockQueryModel
{
    /// <summary>"stock-import" or "stock-export"; set by the action.</summary>
    public string? VoucherType { get; set; }
    public string? TextSearch { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public Guid? WarehouseId { get; set; }
    public Guid? PartnerId { get; set; }
}
