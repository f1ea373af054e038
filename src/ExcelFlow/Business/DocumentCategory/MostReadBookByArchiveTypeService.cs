/*
 * Writes the most borrowed and read sheet. The statistic service's rows for the query go unchanged
 * into the shared document table, which numbers them and fixes the columns.
 */
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IMostReadBookByArchiveTypeService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel);
}

public class MostReadBookByArchiveTypeService(ILibraryStatisticService statistic) : IMostReadBookByArchiveTypeService
{
    public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel) =>
        DocumentExportService.DocumentTable("Sách mượn và đọc nhiều nhất", (await statistic.GetListThongKeSachMuonVaDocNhieuNhat(applicationId, queryModel)).Data);
}
