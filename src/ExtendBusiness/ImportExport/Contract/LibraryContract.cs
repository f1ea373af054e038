using GALREVAN.FileManagementService.Models;
using GALREVAN.Platform;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Contract;

public interface ILibraryContract
{
    Task<MemoryStream> GetFileExcelContract(Guid applicationId, NodeQueryModel queryModel);
    Task<MemoryStream> GetFileWordContract(Guid applicationId, NodeQueryModel queryModel);
}

/// <summary>The "contract" nodes under the "plan" node that the query names.</summary>
public class LibraryContract : ILibraryContract
{
    private const string Title = "DANH SÁCH HỢP ĐỒNG TRONG KẾ HOẠCH";
    private readonly PlatformDbContext _db;

    public LibraryContract(PlatformDbContext db)
    {
        _db = db;
    }

    public Task<MemoryStream> GetFileExcelContract(Guid applicationId, NodeQueryModel queryModel) =>
        LibraryReportService.ChildrenTable(_db, applicationId, queryModel, "plan", "contract", Title, false);

    public Task<MemoryStream> GetFileWordContract(Guid applicationId, NodeQueryModel queryModel) =>
        LibraryReportService.ChildrenTable(_db, applicationId, queryModel, "plan", "contract", Title, true);
}
