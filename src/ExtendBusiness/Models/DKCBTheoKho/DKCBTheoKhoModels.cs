/*
 * Query and row models for counting copies per warehouse, optionally limited to one archive type.
 */
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho;

public class DKCBTheoKhoQueryModel
{
    public Guid? ArchiveTypeId { get; set; }
}

/// <summary>A warehouse and its copies.</summary>
public class DKCBTheoKhoResponseModel : StatisticCategoryRowModel
{
    public int Quantity { get; set; }
}
