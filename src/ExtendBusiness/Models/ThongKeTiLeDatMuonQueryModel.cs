namespace GALREVAN.SLibrary.ExtendBusiness.Models;

/// <summary>The period of the reservation rate, on the orders' creation date.</summary>
public class ThongKeTiLeDatMuonQueryModel
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}
