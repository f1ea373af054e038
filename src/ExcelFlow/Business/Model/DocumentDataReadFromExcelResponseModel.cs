namespace GALREVAN.SLibrary.ExcelFlow.Business.Model;

/// <summary>One row of an acquisition sheet for a supplier order; Error holds its fault, if any.</summary>
public class DocumentDataReadFromExcelResponseModel
{
    public int Row { get; set; }
    public string? Title { get; set; }
    public string? Author { get; set; }
    public string? Publisher { get; set; }
    public int? PublishYear { get; set; }
    public string? Isbn { get; set; }
    public int? Quantity { get; set; }
    public decimal? UnitPrice { get; set; }
    public decimal? Amount { get; set; }
    public string? Error { get; set; }
}
