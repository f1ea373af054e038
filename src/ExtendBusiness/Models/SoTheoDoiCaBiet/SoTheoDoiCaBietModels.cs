/*
 * Query and row models for a register of copies, paged and period-bounded through
 * RegisterPageQueryModel, with an optional warehouse filter.
 */
namespace GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet;

public class ThongKeSoTheoDoiCaBietQueryModel : RegisterPageQueryModel
{
    public Guid? WarehouseId { get; set; }
}

public record SoTheoDoiCaBietETL(string? RegistrationNumber, string? DocumentName, string? Author, string? Publisher, string? PublishYear,
    string? WarehouseName, DateTime EnteredDate, string? Status);
