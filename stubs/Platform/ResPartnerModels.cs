// Stand-in for the maker's contacts service: the query and view models of its partners (readers, suppliers).
namespace GALREVAN.ResContacts.Models;

public class ResPartnerQueryModel
{
    public string? TextSearch { get; set; }
    public Guid? ReaderTypeId { get; set; }
    public Guid? CardTypeId { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

public class ResPartnerViewModel
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string Type { get; set; } = "";
    public Guid? ReaderTypeId { get; set; }
    public string? ReaderTypeName { get; set; }
    public Guid? CardTypeId { get; set; }
    public string? CardTypeName { get; set; }
    public DateTime? CardIssueDate { get; set; }
    public DateTime? CardExpiryDate { get; set; }
    public DateTime? BirthDate { get; set; }
    public string? Gender { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Address { get; set; }
    public string? AvatarPath { get; set; }
}
