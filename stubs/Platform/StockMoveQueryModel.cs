// Stand-in for the maker's warehouse service: the query model of stock vouchers.
namespace GALREVAN.SWarehouse.Business.Models.StockMove;

public class StockMoveQueryModel
{
    public string? TextSearch { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public Guid? WarehouseId { get; set; }
    public Guid? PartnerId { get; set; }
}
