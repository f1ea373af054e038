namespace GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;

/// <summary>ArchiveTypeId: the archive type ("filenet-archive-type") of the periodicals.</summary>
public class SoTheoDoiBaoTapChiQueryModel : RegisterPageQueryModel
{
    public Guid? ArchiveTypeId { get; set; }
}

/// <summary>A periodical and its issues (copies).</summary>
public record SoTheoDoiBaoTapChiResponseModel(string? DocumentCode, string? DocumentName, string? Publisher, string? PublishYear,
    int IssueCount, string RegistrationNumbers);
