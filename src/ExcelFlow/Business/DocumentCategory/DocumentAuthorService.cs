using GALREVAN.FileManagementService.Entities;
using GALREVAN.SearchService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IDocumentAuthorService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, SearchDocumentQueryModel queryModel);
}

/// <summary>The documents the search finds, by publisher, then name.</summary>
public class DocumentAuthorService : IDocumentAuthorService
{
    private readonly ISearchDocumentService _search;

    public DocumentAuthorService(ISearchDocumentService search)
    {
        _search = search;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, SearchDocumentQueryModel queryModel)
    {
        string? Meta(NodeEntity d, string key) => d.Metadata.GetValueOrDefault(key);
        var documents = (await _search.SearchAsync(applicationId, queryModel))
            .OrderBy(d => Meta(d, "Publisher") == null).ThenBy(d => Meta(d, "Publisher")).ThenBy(d => d.Name);
        return DocumentExportService.Table("Báo cáo tài liệu theo nhà xuất bản", "Nhà xuất bản|Mã tài liệu|Tên tài liệu|Tác giả|Năm xuất bản", documents,
            d => new object?[] { Meta(d, "Publisher"), d.Code, d.Name, Meta(d, "Author"), Meta(d, "PublishYear") });
    }
}
