namespace GALREVAN.SLibrary.Entities.Model;

/// <summary>A month and year with the figures to save; Month 0 means the whole year when reading.</summary>
public class ETLLibraryStatisticQueryModel
{
    public int Month { get; set; }
    public int Year { get; set; }
    public int TotalReaders { get; set; }
    public int NewReaders { get; set; }
    public int TotalDocuments { get; set; }
    public int NewDocuments { get; set; }
    public int TotalLoans { get; set; }
    public int TotalReturns { get; set; }
}
