// Stand-in for the maker's warehouse service: the query model of the stock lines issued by vouchers.
namespace GALREVAN.SWarehouse.Business.Models.StockInventoryLine;

public class StockInventoryLineQueryModel
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public Guid? WarehouseId { get; set; }
}
