namespace GALREVAN.SLibrary.Entities;

/// <summary>The monthly figures of a library, one row per application, month and year.</summary>
public class EtlLibraryStatistic
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid ApplicationId { get; set; }
    public int Month { get; set; }
    public int Year { get; set; }
    public int TotalReaders { get; set; }
    public int NewReaders { get; set; }
    public int TotalDocuments { get; set; }
    public int NewDocuments { get; set; }
    public int TotalLoans { get; set; }
    public int TotalReturns { get; set; }
}
