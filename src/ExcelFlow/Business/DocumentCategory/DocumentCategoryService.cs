/*
 * Counts the documents a search finds per archive type. It matches each document's ArchiveTypeId
 * metadata to the application's categories of that group and writes one numbered row per type.
 */
using GALREVAN.Platform;
using GALREVAN.SearchService.Business;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IDocumentCategoryService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, SearchDocumentQueryModel queryModel);
}

/// <summary>The documents the search finds, counted by archive type (blank: none).</summary>
public class DocumentCategoryService(PlatformDbContext db, ISearchDocumentService search) : IDocumentCategoryService
{
    public async Task<MemoryStream> GetFileExcel(Guid applicationId, SearchDocumentQueryModel queryModel)
    {
        // Keyed by the category id as text and ignoring case, so the metadata string matches
        // whatever case its hex digits use.
        var types = await db.BaseCategories.Where(c => c.ApplicationId == applicationId && c.GroupCode == "filenet-archive-type")
            .ToDictionaryAsync(c => c.Id.ToString(), StringComparer.OrdinalIgnoreCase);
        // Documents with no ArchiveTypeId, or one that matches no category, share the null group;
        // it sorts last and leaves code and name blank.
        var groups = (await search.SearchAsync(applicationId, queryModel))
            .GroupBy(d => types.GetValueOrDefault(d.Metadata.GetValueOrDefault("ArchiveTypeId") ?? "")).OrderBy(g => g.Key == null).ThenBy(g => g.Key?.Name);
        return DocumentExportService.Table("Báo cáo danh mục tài liệu", "Mã loại|Loại tài liệu|Số tài liệu", groups,
            g => new object?[] { g.Key?.Code, g.Key?.Name, g.Count() });
    }
}
