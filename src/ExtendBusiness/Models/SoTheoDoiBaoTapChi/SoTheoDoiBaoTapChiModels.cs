/*
 * Query and response models for a periodicals register: each row gives a document's details, its
 * issue count and its registration numbers as one string.
 */
namespace GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;

/// <summary>ArchiveTypeId: the periodicals' archive type.</summary>
public class SoTheoDoiBaoTapChiQueryModel : RegisterPageQueryModel
{
    public Guid? ArchiveTypeId { get; set; }
}

public record SoTheoDoiBaoTapChiResponseModel(string? DocumentCode, string? DocumentName, string? Publisher, string? PublishYear,
    int IssueCount, string RegistrationNumbers);
