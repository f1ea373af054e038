// Stand-in for the maker's file management service: the query of its node search.
namespace GALREVAN.FileManagementService.Models;

public class FileSearchQueryModel
{
    public string? TextSearch { get; set; }
    public string? Type { get; set; }
    public Guid? ParentId { get; set; }
    public Guid? RecordCollectionId { get; set; }
    public Guid? ArchiveTypeId { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public int PageNumber { get; set; } = 1;
    /// <summary>0 takes every row.</summary>
    public int PageSize { get; set; }
}
