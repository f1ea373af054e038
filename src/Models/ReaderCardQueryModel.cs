namespace GALREVAN.SLibrary.Models;

/// <summary>Selects the readers whose cards are printed together.</summary>
public class ReaderCardQueryModel
{
    public List<Guid>? Ids { get; set; }
    public string? TextSearch { get; set; }
    public Guid? ReaderTypeId { get; set; }
    public Guid? CardTypeId { get; set; }
}
