/*
 * Lists the documents a search finds as a publisher report. Publisher, author and publish year are
 * read from each document's metadata by key, and a missing key gives a blank cell.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.SearchService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IDocumentAuthorService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, SearchDocumentQueryModel queryModel);
}

public class DocumentAuthorService(ISearchDocumentService search) : IDocumentAuthorService
{
    public async Task<MemoryStream> GetFileExcel(Guid applicationId, SearchDocumentQueryModel queryModel)
    {
        string? Meta(NodeEntity d, string key) => d.Metadata.GetValueOrDefault(key);
        // Documents without a publisher sort last, since false orders before true; the rest sort
        // by publisher, then by name.
        var documents = (await search.SearchAsync(applicationId, queryModel))
            .OrderBy(d => Meta(d, "Publisher") == null).ThenBy(d => Meta(d, "Publisher")).ThenBy(d => d.Name);
        return DocumentExportService.Table("Báo cáo tài liệu theo nhà xuất bản", "Nhà xuất bản|Mã tài liệu|Tên tài liệu|Tác giả|Năm xuất bản", documents,
            d => new object?[] { Meta(d, "Publisher"), d.Code, d.Name, Meta(d, "Author"), Meta(d, "PublishYear") });
    }
}
