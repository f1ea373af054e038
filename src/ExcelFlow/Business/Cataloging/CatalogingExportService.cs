/*
 * Imports documents with their copies from a spreadsheet and builds Excel and Word exports of
 * documents, article excerpts and copies. Import and validation share CheckRows, which turns each
 * sheet row into a document node, its copy nodes and a fault text; import saves only the
 * fault-free rows, while validation writes each fault back beside the uploaded rows. List exports
 * fetch nodes through the search service, filter and page them in memory, and map them through
 * DocumentTable or CopyRows. Names turns stored category and collection ids into readable names,
 * and the cataloging report service reuses DocumentTable and Title.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Platform;
using GALREVAN.SearchService.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Cataloging;

public interface ICatalogingExportService
{
    Task<int> ImportByFileExcel(Guid applicationId, IFormFile? file, RequestUser actor);
    Task<MemoryStream> ValidateFileExcel(Guid applicationId, IFormFile? file, RequestUser actor);
    Task<MemoryStream> GetFileExcelCataloging(Guid applicationId, string title, string subTitle, FileSearchQueryModel queryModel);
    Task<MemoryStream> GetFileWordCataloging(Guid applicationId, string title, string subTitle, FileSearchQueryModel queryModel);
    Task<MemoryStream> GetExcerptFileWordCataloging(Guid applicationId, FileSearchQueryModel queryModel);
    Task<MemoryStream> GetFileExcel(Guid applicationId, Guid id, RequestUser actor);
    Task<MemoryStream> GetFileExcelIndividual(Guid applicationId, FileSearchQueryModel queryModel);
    Task<MemoryStream> GetFileWordIndividual(Guid applicationId, FileSearchQueryModel queryModel);
}

public class CatalogingExportService : ICatalogingExportService
{
    /// <summary>The document metadata in the order of the import template (after the title).</summary>
    internal static readonly (string Key, string Header)[] Fields =
    {
        ("Author", "Tác giả"), ("Publisher", "Nhà xuất bản"), ("PublishYear", "Năm xuất bản"), ("ArchiveTypeId", "Loại tài liệu"),
        ("RecordCollectionId", "Bộ sưu tập"), ("Classification", "Phân loại"), ("ISBN", "ISBN"), ("HaveRFID", "RFID")
    };
    /// <summary>
    /// Status values, compared without case, that put a copy on the lost or damaged Word list.
    /// </summary>
    private static readonly string[] LostOrDamaged = { "lost", "damaged" };
    /// <summary>
    /// Column headers of both copy lists; CopyRows builds each row's five values in this same
    /// order.
    /// </summary>
    private static readonly string[] CopyHeaders = { "STT", "Số ĐKCB", "Nhan đề", "Kho", "Tình trạng" };
    private readonly PlatformDbContext _db;
    private readonly ISearchDocumentService _search;

    public CatalogingExportService(PlatformDbContext db, ISearchDocumentService search)
    {
        _db = db;
        _search = search;
    }

    public async Task<int> ImportByFileExcel(Guid applicationId, IFormFile? file, RequestUser actor)
    {
        // Each valid row adds its document and all its copies, and the batch is saved with one
        // SaveChangesAsync; faulty rows are skipped while the others still go in, and the count
        // returned is of documents, not copies.
        var rows = await CheckRows(applicationId, new MemoryStream(await ExcelHelper.ReadUpload(file)), actor.UserId);
        var saved = rows.Where(r => r.Fault == null).ToList();
        foreach (var row in saved)
        {
            _db.Nodes.Add(row.Document);
            _db.Nodes.AddRange(row.Copies);
        }
        await _db.SaveChangesAsync();
        return saved.Count;
    }

    public async Task<MemoryStream> ValidateFileExcel(Guid applicationId, IFormFile? file, RequestUser actor)
    {
        // The bytes are kept so the same workbook can be read once for checking and again for
        // writing the result column.
        var bytes = await ExcelHelper.ReadUpload(file);
        var rows = await CheckRows(applicationId, new MemoryStream(bytes), actor.UserId);
        // One result per data row, "OK" or the fault text, in the order CheckRows read the rows.
        return ExcelHelper.WriteResultColumn(new MemoryStream(bytes), rows.Select(r => r.Fault ?? "OK").ToList());
    }

    public async Task<MemoryStream> GetFileExcelCataloging(Guid applicationId, string title, string subTitle, FileSearchQueryModel queryModel)
    {
        // Search results are paged in memory before mapping, so the STT numbering restarts at 1 on
        // each page.
        var (headers, rows) = await DocumentTable(_db, applicationId, Page(queryModel, await Search(applicationId, null, queryModel)));
        return ExcelHelper.WriteExcelTable(Title(title, subTitle, "DANH SÁCH BIÊN MỤC"), headers, rows);
    }

    public async Task<MemoryStream> GetFileWordCataloging(Guid applicationId, string title, string subTitle, FileSearchQueryModel queryModel)
    {
        var (headers, rows) = await DocumentTable(_db, applicationId, Page(queryModel, await Search(applicationId, null, queryModel)));
        return ExcelHelper.WriteWordTable(Title(title, subTitle, "DANH SÁCH BIÊN MỤC"), headers, rows);
    }

    public async Task<MemoryStream> GetExcerptFileWordCataloging(Guid applicationId, FileSearchQueryModel queryModel)
    {
        // Excerpts always search for type "article", whatever queryModel.Type holds.
        var articles = Page(queryModel, await Search(applicationId, "article", queryModel));
        var parentIds = articles.Where(a => a.ParentId != null).Select(a => a.ParentId!.Value).ToList();
        // Names of the articles' parent nodes are loaded in one query; an article whose parent is
        // not found gets no source part.
        var sources = await _db.Nodes.Where(n => n.ApplicationId == applicationId && parentIds.Contains(n.Id))
            .ToDictionaryAsync(n => n.Id, n => n.Name);
        var rows = articles.Select((a, i) =>
        {
            // An entry is built as author, title, source and year; author "A", title "B", source
            // "C" and year "1999" give "A. B // C. - 1999.", and an empty author or title is left
            // out of the join.
            var entry = string.Join(". ", new[] { a.Metadata.GetValueOrDefault("Author"), a.Name }.Where(s => !string.IsNullOrEmpty(s)));
            var source = a.ParentId == null ? null : sources.GetValueOrDefault(a.ParentId.Value);
            if (!string.IsNullOrEmpty(source)) entry += " // " + source;
            if (a.Metadata.TryGetValue("PublishYear", out var year)) entry += ". - " + year;
            return new object?[] { i + 1, entry + "." };
        });
        return ExcelHelper.WriteWordTable("THƯ MỤC BÀI TRÍCH", new[] { "STT", "Bài trích" }, rows);
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, Guid id, RequestUser actor)
    {
        // Only a node of type "document" in this application matches; any other id throws
        // ArgumentException.
        var document = await _db.Nodes.FirstOrDefaultAsync(n => n.ApplicationId == applicationId && n.Type == "document" && n.Id == id)
                       ?? throw new ArgumentException($"Document {id} was not found.");
        var names = await Names(_db, applicationId);
        // Metadata keys listed in Fields are shown with their header, other keys as stored, and
        // values that are known category or collection ids are shown by name.
        var labels = Fields.ToDictionary(f => f.Key, f => f.Header);
        // The sheet is a key and value list: code and title first, then the metadata in dictionary
        // order, then one row per copy, sorted by code, with warehouse and status in the third and
        // fourth columns.
        var rows = new List<object?[]> { new object?[] { "Mã", document.Code }, new object?[] { "Nhan đề", document.Name } };
        rows.AddRange(document.Metadata.Select(m => new object?[] { labels.GetValueOrDefault(m.Key, m.Key), names.GetValueOrDefault(m.Value, m.Value) }));
        var copies = await _db.Nodes.Where(n => n.ApplicationId == applicationId && n.Type == "individual" && n.ParentId == id).ToListAsync();
        rows.AddRange(copies.OrderBy(c => c.Code).Select(c => new object?[] { "Số ĐKCB", c.Code, Value(names, c, "WarehouseId"), Value(names, c, "Status") }));
        return ExcelHelper.WriteExcelTable("CHI TIẾT BIÊN MỤC", new[] { "Thông tin", "Giá trị", "Kho", "Tình trạng" }, rows);
    }

    /// <summary>
    /// Lists every copy the query selects, with no status filter.
    /// </summary>
    public async Task<MemoryStream> GetFileExcelIndividual(Guid applicationId, FileSearchQueryModel queryModel) =>
        ExcelHelper.WriteExcelTable("SỔ ĐĂNG KÝ CÁ BIỆT", CopyHeaders, await CopyRows(applicationId, queryModel, _ => true));

    /// <summary>
    /// Keeps only copies whose Status metadata is "lost" or "damaged" in any case; a missing Status
    /// counts as empty and is left out.
    /// </summary>
    public async Task<MemoryStream> GetFileWordIndividual(Guid applicationId, FileSearchQueryModel queryModel) =>
        ExcelHelper.WriteWordTable("DANH SÁCH TÀI LIỆU MẤT, HƯ HỎNG", CopyHeaders, await CopyRows(applicationId, queryModel,
            c => LostOrDamaged.Contains(c.Metadata.GetValueOrDefault("Status") ?? "", StringComparer.OrdinalIgnoreCase)));

    /// <summary>The one row mapping of documents, shared by the report and the list exports.</summary>
    internal static async Task<(string[] Headers, List<object?[]> Rows)> DocumentTable(PlatformDbContext db, Guid applicationId, List<NodeEntity> documents)
    {
        // Copies of all the documents are loaded in one query and grouped by parent in code order;
        // a document without copies gets an empty registration cell. The ids are cast to Guid? so
        // Contains can compare them with the nullable ParentId.
        var names = await Names(db, applicationId);
        var ids = documents.Select(d => (Guid?)d.Id).ToList();
        var copies = (await db.Nodes.Where(n => n.ApplicationId == applicationId && n.Type == "individual" && ids.Contains(n.ParentId)).ToListAsync())
            .OrderBy(c => c.Code).ToLookup(c => c.ParentId);
        // Columns are STT, title, the eight Fields headers, then the registration numbers; each
        // row below is built in that same order.
        var headers = new[] { "STT", "Nhan đề" }.Concat(Fields.Select(f => f.Header)).Append("Số ĐKCB").ToArray();
        var rows = documents.Select((d, i) => new object?[] { i + 1, d.Name }.Concat(Fields.Select(f => Value(names, d, f.Key)))
            .Append(string.Join(", ", copies[d.Id].Select(c => c.Code))).ToArray()).ToList();
        return (headers, rows);
    }

    /// <summary>
    /// An empty title falls back to the given default, and a non-empty subtitle is appended with "
    /// - "; an empty title with subtitle "Kho A" gives "DANH SÁCH BIÊN MỤC - Kho A".
    /// </summary>
    internal static string Title(string title, string subTitle, string fallback) =>
        string.Join(" - ", new[] { string.IsNullOrEmpty(title) ? fallback : title, subTitle }.Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>Names of the application's categories (archive types, warehouses) and record collections, by id.</summary>
    private static async Task<Dictionary<string, string>> Names(PlatformDbContext db, Guid applicationId)
    {
        var categories = await db.BaseCategories.Where(c => c.ApplicationId == applicationId).Select(c => new { c.Id, c.Name }).ToListAsync();
        var collections = await db.Nodes.Where(n => n.ApplicationId == applicationId && n.Type == "record-collection")
            .Select(n => new { n.Id, Name = n.Name ?? "" }).ToListAsync();
        // Keys are id strings compared without case, because node metadata holds these ids as
        // text.
        return categories.Concat(collections).ToDictionary(x => x.Id.ToString(), x => x.Name, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An absent key gives null; a present value is replaced by its name when it is a known id, and
    /// otherwise returned as stored.
    /// </summary>
    private static string? Value(Dictionary<string, string> names, NodeEntity node, string key) =>
        node.Metadata.TryGetValue(key, out var value) ? names.GetValueOrDefault(value, value) : null;

    private async Task<List<NodeEntity>> Search(Guid applicationId, string? type, FileSearchQueryModel queryModel)
    {
        // Only the archive type and collection that are set become required filters, each on the
        // keyword subfield of its metadata field.
        var filters = new[] { ("ArchiveTypeId", queryModel.ArchiveTypeId), ("RecordCollectionId", queryModel.RecordCollectionId) }
            .Where(f => f.Item2 != null)
            .Select(f => new SearchDocumentFieldFilter { FieldName = $"metadata.{f.Item1}.keyword", FilterValue = f.Item2.ToString() }).ToList();
        // A non-null type argument overrides queryModel.Type.
        var nodes = await _search.SearchAsync(applicationId, new SearchDocumentQueryModel
        {
            ApplicationId = applicationId, TextSearch = queryModel.TextSearch, ObjectType = type ?? queryModel.Type,
            RequiredFieldFilters = filters, DateFrom = queryModel.DateFrom, DateTo = queryModel.DateTo
        });
        // The parent filter is applied in memory after the search.
        return nodes.Where(n => queryModel.ParentId == null || n.ParentId == queryModel.ParentId).ToList();
    }

    /// <summary>
    /// A PageSize of 0 or less returns every row, and page numbers below 1 count as 1; page 3 with
    /// size 20 skips 40 rows and takes 20.
    /// </summary>
    private static List<T> Page<T>(FileSearchQueryModel queryModel, List<T> rows) => queryModel.PageSize > 0
        ? rows.Skip((Math.Max(queryModel.PageNumber, 1) - 1) * queryModel.PageSize).Take(queryModel.PageSize).ToList()
        : rows;

    /// <summary>The copies the query selects: text, parent and dates on the copy, archive type and collection on its document.</summary>
    private async Task<List<object?[]>> CopyRows(Guid applicationId, FileSearchQueryModel queryModel, Func<NodeEntity, bool> keep)
    {
        // Two searches run: documents filtered by archive type and collection, and copies filtered
        // by text, parent and dates. A copy is kept only when its parent is among the found
        // documents and keep accepts it.
        var documents = (await Search(applicationId, "document", new FileSearchQueryModel
            { ArchiveTypeId = queryModel.ArchiveTypeId, RecordCollectionId = queryModel.RecordCollectionId })).ToDictionary(d => d.Id);
        var copies = await Search(applicationId, "individual", new FileSearchQueryModel
            { TextSearch = queryModel.TextSearch, ParentId = queryModel.ParentId, DateFrom = queryModel.DateFrom, DateTo = queryModel.DateTo });
        var names = await Names(_db, applicationId);
        // Paging comes after filtering and ordering by code, so numbering restarts on each page.
        return Page(queryModel, copies.Where(c => c.ParentId != null && documents.ContainsKey(c.ParentId.Value) && keep(c)).OrderBy(c => c.Code).ToList())
            .Select((c, i) => new object?[] { i + 1, c.Code, documents[c.ParentId!.Value].Name, Value(names, c, "WarehouseId"), Value(names, c, "Status") })
            .ToList();
    }


    /// <summary>Each sheet row as a document with its copies, and its fault (null when the row is valid).</summary>
    private async Task<List<(string? Fault, NodeEntity Document, List<NodeEntity> Copies)>> CheckRows(Guid applicationId, Stream stream, Guid userId)
    {
        // Lookups are loaded once before the loop: archive types by group code, collections, and
        // every registration number already in use, compared without case.
        var archiveTypes = await _db.BaseCategories.Where(c => c.ApplicationId == applicationId && c.GroupCode == "filenet-archive-type").ToListAsync();
        var collections = await _db.Nodes.Where(n => n.ApplicationId == applicationId && n.Type == "record-collection").ToListAsync();
        var taken = (await _db.Nodes.Where(n => n.ApplicationId == applicationId && n.Type == "individual" && n.Code != null)
            .Select(n => n.Code!).ToListAsync()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var result = new List<(string?, NodeEntity, List<NodeEntity>)>();
        // Row layout: cell 0 is the title, cells 1 to 8 follow the first eight Fields entries, and
        // cell 8 also holds the registration numbers.
        foreach (var (_, cells) in ExcelHelper.ReadRows(stream))
        {
            string Cell(int i) => i < cells.Length ? cells[i] : "";
            var document = new NodeEntity { ApplicationId = applicationId, Type = "document", Name = Cell(0), CreatedByUserId = userId };
            // Cells 1 to 7 are stored raw under the first seven Fields keys, Author through ISBN,
            // and only when non-empty; HaveRFID is never read from the sheet.
            for (var i = 0; i < 7; i++)
            {
                if (Cell(i + 1) != "") document.Metadata[Fields[i].Key] = Cell(i + 1);
            }
            var faults = new List<string>();
            if (Cell(0) == "") faults.Add("Thiếu nhan đề");
            // Cell 4 holds an archive type code. A match replaces the raw code with the category
            // id, while an unknown non-empty code is a fault and keeps the raw text.
            var archiveType = archiveTypes.FirstOrDefault(t => t.Code.Equals(Cell(4), StringComparison.OrdinalIgnoreCase));
            if (archiveType != null) document.Metadata["ArchiveTypeId"] = archiveType.Id.ToString();
            else if (Cell(4) != "") faults.Add($"Không có loại tài liệu mã {Cell(4)}");
            // Cell 5 holds a collection code; an unmatched code is not a fault and stays as raw
            // text.
            var collection = collections.FirstOrDefault(c => string.Equals(c.Code, Cell(5), StringComparison.OrdinalIgnoreCase));
            if (collection != null) document.Metadata["RecordCollectionId"] = collection.Id.ToString();
            // Registration numbers are split on comma, semicolon or newline, trimmed, and
            // de-duplicated without case; "A1, a1;B2" yields A1 and B2.
            var codes = Cell(8).Split(new[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // A number already in use, either in the database or in an earlier valid row of the
            // same sheet, is a fault.
            faults.AddRange(codes.Where(taken.Contains).Select(c => $"Số ĐKCB {c} đã có"));
            // Only fault-free rows reserve their numbers, so a rejected row does not block later
            // rows that use the same numbers.
            if (faults.Count == 0) taken.UnionWith(codes);
            // Copies are built for faulty rows too; validation ignores them and import drops them
            // with their row.
            var copies = codes.Select(c => new NodeEntity
            {
                ApplicationId = applicationId, ParentId = document.Id, Type = "individual", Code = c, Name = document.Name, CreatedByUserId = userId
            }).ToList();
            result.Add((faults.Count == 0 ? null : string.Join("; ", faults), document, copies));
        }
        return result;
    }
}
