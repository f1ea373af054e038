namespace GALREVAN.SLibrary.ExtendBusiness.Models;

/// <summary>Page and period of a register; the tracking-log files ask for all rows.</summary>
public class RegisterPageQueryModel : StatisticPeriodQueryModel
{
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

public class BaoCaoSoMuonTheoKieuBanDocQueryModel : RegisterPageQueryModel
{
    public Guid? ReaderTypeId { get; set; }
}

public record BaoCaoSoMuonTheoKieuBanDocResponseModel(string? ReaderTypeName, string? ReaderCode, string? ReaderName, string? DocumentName,
    string? RegistrationNumber, DateTime BorrowDate, DateTime? DueDate, DateTime? ReturnDate);
