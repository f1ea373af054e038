using GALREVAN.FileManagementService.Models;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Contract;

/// <summary>The "contract" nodes under the "plan" node named; LibraryReportService implements it.</summary>
public interface ILibraryContract
{
    Task<MemoryStream> GetFileExcelContract(Guid applicationId, NodeQueryModel queryModel);
    Task<MemoryStream> GetFileWordContract(Guid applicationId, NodeQueryModel queryModel);
}
