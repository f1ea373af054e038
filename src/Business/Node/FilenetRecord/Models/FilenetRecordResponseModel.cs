/*
 * Carries one record node back to a caller; Type and Metadata start as an empty string and an
 * empty dictionary, so neither is null.
 */
namespace GALREVAN.SLibrary.Business.Node.FilenetRecord.Models;

public class FilenetRecordResponseModel
{
    public Guid Id { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string Type { get; set; } = "";
    public Guid? ParentId { get; set; }
    public Guid? ArchiveTypeId { get; set; }
    public Dictionary<string, string> Metadata { get; set; } = new();
    public DateTime CreatedOnDate { get; set; }
}
