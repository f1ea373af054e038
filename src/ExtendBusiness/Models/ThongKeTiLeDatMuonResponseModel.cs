namespace GALREVAN.SLibrary.ExtendBusiness.Models;

/// <summary>A document's reservations, loans, and reservations as a percentage of loans (null without loans).</summary>
public class ThongKeTiLeDatMuonResponseModel
{
    public Guid DocumentId { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    public int ReservationCount { get; set; }
    public int BorrowCount { get; set; }
    public decimal? Rate { get; set; }
}
