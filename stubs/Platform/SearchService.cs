// Stand-in for the maker's search service: a search over the document nodes of the platform file.
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Platform;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SearchService.Business;

public class SearchDocumentFieldFilter
{
    /// <summary>"metadata.X.keyword" matches the metadata key X.</summary>
    public string FieldName { get; set; } = "";
    public string? FilterValue { get; set; }
}

public class SearchDocumentQueryModel
{
    public Guid ApplicationId { get; set; }
    public string? TextSearch { get; set; }
    public string? ObjectType { get; set; }
    public List<SearchDocumentFieldFilter> RequiredFieldFilters { get; set; } = new();
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}

public interface ISearchDocumentService
{
    Task<List<NodeEntity>> SearchAsync(Guid applicationId, SearchDocumentQueryModel queryModel);
}

public class SearchDocumentService : ISearchDocumentService
{
    private readonly PlatformDbContext _db;

    public SearchDocumentService(PlatformDbContext db)
    {
        _db = db;
    }

    public async Task<List<NodeEntity>> SearchAsync(Guid applicationId, SearchDocumentQueryModel queryModel)
    {
        var type = string.IsNullOrEmpty(queryModel.ObjectType) ? "document" : queryModel.ObjectType;
        var query = _db.Nodes.Where(n => n.ApplicationId == applicationId && n.Type == type);
        if (queryModel.DateFrom != null) query = query.Where(n => n.CreatedOnDate >= queryModel.DateFrom);
        if (queryModel.DateTo != null) query = query.Where(n => n.CreatedOnDate.Date <= queryModel.DateTo);
        var nodes = await query.OrderBy(n => n.CreatedOnDate).ToListAsync();
        var text = queryModel.TextSearch?.Trim();
        return nodes.Where(n =>
                (string.IsNullOrEmpty(text) ||
                 (n.Name ?? "").Contains(text, StringComparison.OrdinalIgnoreCase) ||
                 (n.Code ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)) &&
                queryModel.RequiredFieldFilters.All(f => Matches(n, f)))
            .ToList();
    }

    private static bool Matches(NodeEntity node, SearchDocumentFieldFilter filter)
    {
        var parts = filter.FieldName.Split('.');
        if (parts.Length < 2 || parts[0] != "metadata") return true;
        return node.Metadata.TryGetValue(parts[1], out var value) &&
               string.Equals(value, filter.FilterValue, StringComparison.OrdinalIgnoreCase);
    }
}
