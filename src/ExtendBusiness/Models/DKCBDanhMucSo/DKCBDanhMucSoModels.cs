using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo;

public class DKCBDanhMucSoQueryModel
{
    public Guid? WarehouseId { get; set; }
}

/// <summary>An archive (document) type and its copies.</summary>
public class DKCBDanhMucSoResponseModel : StatisticCategoryRowModel
{
    public int Quantity { get; set; }
}
