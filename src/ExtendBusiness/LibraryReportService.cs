/*
 * Builds the library registers as pages, plus node-list exports. Each register loads all its
 * candidate rows into memory: loans from CirculateLoans, or the application's "document" and
 * "individual" nodes. It resolves category ids to names through a lookup, then filters by period
 * with In, orders, and pages in memory with Page. Children serves the collection and contract
 * exports. It finds the named parent node, numbers its children by code and writes them to Excel
 * or Word. The loan-count report is delegated to the statistic service.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.OrderService.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Circulate;
using GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Contract;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExtendBusiness;

public interface ILibraryReportService
{
    Task<ResponsePagination<BaoCaoSoMuonTheoKieuBanDocResponseModel>> GetListSoMuonTheoKieuBanDoc(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel);
    Task<ResponsePagination<SoTheoDoiCaBietETL>> GetListSoTheoDoiCaBiet(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel);
    Task<ResponsePagination<SoTheoDoiBaoTapChiResponseModel>> GetListThongKeSoTheoDoiBaoTapChi(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel);
    Task<MemoryStream> ExportFileExcelFileNetRecored(Guid applicationId, NodeQueryModel queryModel);
    Task<MemoryStream> ExportFileWordFileNetRecored(Guid applicationId, NodeQueryModel queryModel);
    Task<MemoryStream> GetFileExcelNumberOfDocumentLoans(Guid applicationId, OrderLineItemQueryModel queryModel);
}

/// <summary>Registers paged in memory; node lists (a collection, a plan's contracts).</summary>
public class LibraryReportService(PlatformDbContext db, ILibraryStatisticService statistic) : ILibraryReportService, ILibraryContract
{
    /// <summary>
    /// Keeps loans whose borrow date falls in the period and whose reader has the requested type. A
    /// missing reader or reader type gives a null type name, since the lookup returns an empty
    /// sequence. Rows are ordered by that name.
    /// </summary>
    public async Task<ResponsePagination<BaoCaoSoMuonTheoKieuBanDocResponseModel>> GetListSoMuonTheoKieuBanDoc(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel)
    {
        var names = await CategoryNames(applicationId);
        var loans = await CirculateLoans.Load(db, applicationId, "borrow", null, null);
        return Page(loans.Where(l => In(l.Line.BorrowDate, queryModel) &&
            (queryModel.ReaderTypeId == null || l.Reader?.ReaderTypeId == queryModel.ReaderTypeId))
            .Select(l => new BaoCaoSoMuonTheoKieuBanDocResponseModel(names[l.Reader?.ReaderTypeId].FirstOrDefault(), l.Reader?.Code, l.Reader?.Name,
                l.Document?.Name ?? l.Copy?.Name, l.Copy?.Code, l.Line.BorrowDate, l.Line.DueDate, l.Line.ReturnDate))
            .OrderBy(r => r.ReaderTypeName), queryModel);
    }

    public async Task<ResponsePagination<SoTheoDoiCaBietETL>> GetListSoTheoDoiCaBiet(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel)
    {
        var names = await CategoryNames(applicationId);
        var nodes = await Catalog(applicationId);
        // Documents are keyed by id so that each copy's ParentId finds its document. With no
        // document, the name falls back to the copy's name and the document metadata is null.
        var documents = nodes.ToLookup(n => (Guid?)n.Id);
        // Copies are filtered by creation date and by the WarehouseId stored in their metadata.
        // The warehouse name comes from the category lookup.
        return Page(nodes.Where(c => c.Type == "individual" && In(c.CreatedOnDate, queryModel) &&
            (queryModel.WarehouseId == null || MetaId(c, "WarehouseId") == queryModel.WarehouseId))
            .OrderBy(c => c.Code).Select(c => (c, d: documents[c.ParentId].FirstOrDefault()))
            .Select(x => new SoTheoDoiCaBietETL(x.c.Code, x.d?.Name ?? x.c.Name, Meta(x.d, "Author"), Meta(x.d, "Publisher"), Meta(x.d, "PublishYear"),
                names[MetaId(x.c, "WarehouseId")].FirstOrDefault(), x.c.CreatedOnDate, Meta(x.c, "Status"))), queryModel);
    }

    /// <summary>Documents of the archive type, by name, with their copies (issues) entered in the period.</summary>
    public async Task<ResponsePagination<SoTheoDoiBaoTapChiResponseModel>> GetListThongKeSoTheoDoiBaoTapChi(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel)
    {
        // The archive type is required. Without it the method throws before touching the database.
        var type = queryModel.ArchiveTypeId ?? throw new ArgumentException("Chưa chọn loại tài liệu báo, tạp chí.");
        var nodes = await Catalog(applicationId);
        // Only copies created in the period count as issues, but every document of the type is
        // still listed, with 0 and "" when it has none.
        var issues = nodes.Where(n => n.Type == "individual" && In(n.CreatedOnDate, queryModel)).ToLookup(n => n.ParentId);
        return Page(nodes.Where(d => d.Type == "document" && MetaId(d, "ArchiveTypeId") == type).OrderBy(d => d.Name)
            .Select(d => new SoTheoDoiBaoTapChiResponseModel(d.Code, d.Name, Meta(d, "Publisher"), Meta(d, "PublishYear"), issues[d.Id].Count(), string.Join(", ", issues[d.Id].Select(c => c.Code).Order()))), queryModel);
    }

    public Task<MemoryStream> ExportFileExcelFileNetRecored(Guid applicationId, NodeQueryModel queryModel) =>
        Children(applicationId, queryModel, "record-collection", null, "DANH SÁCH BỘ SƯU TẬP", false);

    public Task<MemoryStream> ExportFileWordFileNetRecored(Guid applicationId, NodeQueryModel queryModel) =>
        Children(applicationId, queryModel, "record-collection", null, "DANH SÁCH BỘ SƯU TẬP", true);

    /// <summary>
    /// Contracts are limited to "contract" children. The collection exports above pass no child
    /// type and list every child.
    /// </summary>
    public Task<MemoryStream> GetFileExcelContract(Guid applicationId, NodeQueryModel queryModel) =>
        Children(applicationId, queryModel, "plan", "contract", "DANH SÁCH HỢP ĐỒNG TRONG KẾ HOẠCH", false);

    public Task<MemoryStream> GetFileWordContract(Guid applicationId, NodeQueryModel queryModel) =>
        Children(applicationId, queryModel, "plan", "contract", "DANH SÁCH HỢP ĐỒNG TRONG KẾ HOẠCH", true);

    /// <summary>
    /// Only the Data rows of the statistic list are written.
    /// </summary>
    public async Task<MemoryStream> GetFileExcelNumberOfDocumentLoans(Guid applicationId, OrderLineItemQueryModel queryModel) =>
        DocumentExportService.DocumentTable("BÁO CÁO LƯỢT MƯỢN TÀI LIỆU", (await statistic.GetListThongKeLuotMuonTaiLieu(applicationId, queryModel)).Data);

    /// <summary>The children (of childType, if given) of the parentType node named.</summary>
    private async Task<MemoryStream> Children(Guid applicationId, NodeQueryModel queryModel, string parentType, string? childType, string title, bool word)
    {
        // The parent has to have the given type and belong to the application, or the method
        // throws.
        var parent = await db.Nodes.FirstOrDefaultAsync(n => n.ApplicationId == applicationId && n.Type == parentType && n.Id == queryModel.ParentId)
            ?? throw new ArgumentException("Không tìm thấy nút " + parentType);
        // Children are ordered by code and numbered from 1.
        var rows = (await db.Nodes.Where(n => n.ApplicationId == applicationId && n.ParentId == parent.Id && (childType == null || n.Type == childType))
            .OrderBy(n => n.Code).ToListAsync()).Select((n, i) => new object?[] { i + 1, n.Code, n.Name, n.CreatedOnDate });
        (string heading, string[] headers) = ($"{title} {parent.Name}", ["STT", "Mã", "Tên", "Ngày tạo"]);
        // The same heading, headers and rows go to whichever writer is chosen.
        return word ? ExcelHelper.WriteWordTable(heading, headers, rows) : ExcelHelper.WriteExcelTable(heading, headers, rows);
    }

    /// <summary>
    /// Loads all document and copy nodes of the application at once. The register filters then run
    /// in memory.
    /// </summary>
    private Task<List<NodeEntity>> Catalog(Guid applicationId) =>
        db.Nodes.Where(n => n.ApplicationId == applicationId && (n.Type == "document" || n.Type == "individual")).ToListAsync();

    /// <summary>
    /// Covers categories of every group, keyed by id. A null key yields an empty sequence.
    /// </summary>
    private async Task<ILookup<Guid?, string>> CategoryNames(Guid applicationId) =>
        (await db.BaseCategories.Where(c => c.ApplicationId == applicationId).ToListAsync()).ToLookup(c => (Guid?)c.Id, c => c.Name);

    private static string? Meta(NodeEntity? node, string key) => node?.Metadata.GetValueOrDefault(key);

    /// <summary>
    /// A missing node, missing key or non-Guid value gives null.
    /// </summary>
    private static Guid? MetaId(NodeEntity node, string key) => Guid.TryParse(Meta(node, key), out var id) ? id : null;

    /// <summary>
    /// Compares calendar dates only, and both bounds are inclusive. A null bound leaves that side
    /// open, so a row late on the DateTo day still counts.
    /// </summary>
    private static bool In(DateTime date, StatisticPeriodQueryModel period) =>
        (period.DateFrom == null || date.Date >= period.DateFrom.Value.Date) && (period.DateTo == null || date.Date <= period.DateTo.Value.Date);

    /// <summary>
    /// The page number is raised to at least 1, and a size of 0 or less becomes 20. For example, 45
    /// rows at page 3 with size 20 skip 40 and return 5, with a total of 45.
    /// </summary>
    private static ResponsePagination<T> Page<T>(IEnumerable<T> rows, RegisterPageQueryModel queryModel)
    {
        var all = rows.ToList();
        var (number, size) = (Math.Max(queryModel.PageNumber, 1), queryModel.PageSize > 0 ? queryModel.PageSize : 20);
        return new(all.Skip((number - 1) * size).Take(size).ToList(), number, size, all.Count);
    }
}
