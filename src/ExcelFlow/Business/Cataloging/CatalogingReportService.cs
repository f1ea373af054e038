/*
 * Builds the cataloging report workbook by running the given search query as it stands, mapping
 * the results through the export service's DocumentTable, and titling the sheet with its Title
 * helper, falling back to "BÁO CÁO BIÊN MỤC".
 */
using GALREVAN.Platform;
using GALREVAN.SearchService.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Cataloging;

public interface ICatalogingReportService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, string title, string subTitle, SearchDocumentQueryModel queryModel);
}

public class CatalogingReportService : ICatalogingReportService
{
    private readonly PlatformDbContext _db;
    private readonly ISearchDocumentService _search;

    public CatalogingReportService(PlatformDbContext db, ISearchDocumentService search)
    {
        _db = db;
        _search = search;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, string title, string subTitle, SearchDocumentQueryModel queryModel)
    {
        // Unlike the export service's lists, no parent filter or paging is applied to these search
        // results.
        var (headers, rows) = await CatalogingExportService.DocumentTable(_db, applicationId, await _search.SearchAsync(applicationId, queryModel));
        return ExcelHelper.WriteExcelTable(CatalogingExportService.Title(title, subTitle, "BÁO CÁO BIÊN MỤC"), headers, rows);
    }
}
