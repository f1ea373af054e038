using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.OrderService.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Circulate;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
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

/// <summary>The registers (paged in memory) and the node lists.</summary>
public class LibraryReportService : ILibraryReportService
{
    private readonly PlatformDbContext _db;
    private readonly ILibraryStatisticService _statistic;

    public LibraryReportService(PlatformDbContext db, ILibraryStatisticService statistic)
    {
        _db = db;
        _statistic = statistic;
    }

    /// <summary>Loans by reader type, then borrow date.</summary>
    public async Task<ResponsePagination<BaoCaoSoMuonTheoKieuBanDocResponseModel>> GetListSoMuonTheoKieuBanDoc(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel)
    {
        var names = await CategoryNames(applicationId);
        var loans = await CirculateLoans.Load(_db, applicationId, "borrow", null, null);
        return Page(loans.Where(l => In(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo) &&
                                     (queryModel.ReaderTypeId == null || l.Reader?.ReaderTypeId == queryModel.ReaderTypeId))
            .Select(l => new BaoCaoSoMuonTheoKieuBanDocResponseModel(names[l.Reader?.ReaderTypeId].FirstOrDefault(), l.Reader?.Code, l.Reader?.Name,
                l.Document?.Name ?? l.Copy?.Name, l.Copy?.Code, l.Line.BorrowDate, l.Line.DueDate, l.Line.ReturnDate))
            .OrderBy(r => r.ReaderTypeName), queryModel);
    }

    /// <summary>Copies entered in the period, by registration number.</summary>
    public async Task<ResponsePagination<SoTheoDoiCaBietETL>> GetListSoTheoDoiCaBiet(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel)
    {
        var names = await CategoryNames(applicationId);
        var nodes = await Catalog(applicationId);
        var documents = nodes.ToLookup(n => (Guid?)n.Id);
        return Page(nodes.Where(c => c.Type == "individual" && In(c.CreatedOnDate, queryModel.DateFrom, queryModel.DateTo) &&
                                     (queryModel.WarehouseId == null || MetaId(c, "WarehouseId") == queryModel.WarehouseId))
            .OrderBy(c => c.Code).Select(c => (c, d: documents[c.ParentId].FirstOrDefault()))
            .Select(x => new SoTheoDoiCaBietETL(x.c.Code, x.d?.Name ?? x.c.Name, Meta(x.d, "Author"), Meta(x.d, "Publisher"), Meta(x.d, "PublishYear"),
                names[MetaId(x.c, "WarehouseId")].FirstOrDefault(), x.c.CreatedOnDate, Meta(x.c, "Status"))), queryModel);
    }

    /// <summary>The documents of the periodicals' archive type, by name, with their copies (issues).</summary>
    public async Task<ResponsePagination<SoTheoDoiBaoTapChiResponseModel>> GetListThongKeSoTheoDoiBaoTapChi(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel)
    {
        var type = queryModel.ArchiveTypeId ?? throw new ArgumentException("Chưa chọn loại tài liệu báo, tạp chí.");
        var nodes = await Catalog(applicationId);
        var issues = nodes.Where(n => n.Type == "individual").ToLookup(n => n.ParentId);
        return Page(nodes.Where(d => d.Type == "document" && MetaId(d, "ArchiveTypeId") == type).OrderBy(d => d.Name)
            .Select(d => new SoTheoDoiBaoTapChiResponseModel(d.Code, d.Name, Meta(d, "Publisher"), Meta(d, "PublishYear"), issues[d.Id].Count(), string.Join(", ", issues[d.Id].Select(c => c.Code).Order()))), queryModel);
    }

    public Task<MemoryStream> ExportFileExcelFileNetRecored(Guid applicationId, NodeQueryModel queryModel) =>
        ChildrenTable(_db, applicationId, queryModel, "record-collection", null, "DANH SÁCH BỘ SƯU TẬP", false);

    public Task<MemoryStream> ExportFileWordFileNetRecored(Guid applicationId, NodeQueryModel queryModel) =>
        ChildrenTable(_db, applicationId, queryModel, "record-collection", null, "DANH SÁCH BỘ SƯU TẬP", true);

    public async Task<MemoryStream> GetFileExcelNumberOfDocumentLoans(Guid applicationId, OrderLineItemQueryModel queryModel) =>
        ExcelHelper.WriteExcelTable("BÁO CÁO LƯỢT MƯỢN TÀI LIỆU",
            ["STT", "Mã tài liệu", "Tên tài liệu", "Tác giả", "Nhà xuất bản", "Năm xuất bản", "Loại tài liệu", "Số bản", "Số lượt mượn"],
            (await _statistic.GetListThongKeLuotMuonTaiLieu(applicationId, queryModel)).Data.Select((r, i) => new object?[]
                { i + 1, r.DocumentCode, r.DocumentName, r.Author, r.Publisher, r.PublishYear, r.ArchiveTypeName, r.CopyCount, r.LoanCount }));

    /// <summary>The children (of childType, if given) of the parentType node that the query names.</summary>
    internal static async Task<MemoryStream> ChildrenTable(PlatformDbContext db, Guid applicationId, NodeQueryModel queryModel,
        string parentType, string? childType, string title, bool word)
    {
        var parent = await db.Nodes.FirstOrDefaultAsync(n => n.ApplicationId == applicationId && n.Type == parentType && n.Id == queryModel.ParentId)
                     ?? throw new ArgumentException($"Không tìm thấy nút {parentType} {queryModel.ParentId}.");
        var rows = (await db.Nodes.Where(n => n.ApplicationId == applicationId && n.ParentId == parent.Id && (childType == null || n.Type == childType))
            .OrderBy(n => n.Code).ToListAsync()).Select((n, i) => new object?[] { i + 1, n.Code, n.Name, n.CreatedOnDate });
        (string heading, string[] headers) = ($"{title} {parent.Name}", ["STT", "Mã", "Tên", "Ngày tạo"]);
        return word ? ExcelHelper.WriteWordTable(heading, headers, rows) : ExcelHelper.WriteExcelTable(heading, headers, rows);
    }

    private Task<List<NodeEntity>> Catalog(Guid applicationId) =>
        _db.Nodes.Where(n => n.ApplicationId == applicationId && (n.Type == "document" || n.Type == "individual")).ToListAsync();

    private async Task<ILookup<Guid?, string>> CategoryNames(Guid applicationId) =>
        (await _db.BaseCategories.Where(c => c.ApplicationId == applicationId).ToListAsync()).ToLookup(c => (Guid?)c.Id, c => c.Name);

    private static string? Meta(NodeEntity? node, string key) => node?.Metadata.GetValueOrDefault(key);

    private static Guid? MetaId(NodeEntity node, string key) => Guid.TryParse(Meta(node, key), out var id) ? id : null;

    private static bool In(DateTime date, DateTime? from, DateTime? to) =>
        (from == null || date.Date >= from.Value.Date) && (to == null || date.Date <= to.Value.Date);

    private static ResponsePagination<T> Page<T>(IEnumerable<T> rows, RegisterPageQueryModel queryModel)
    {
        var all = rows.ToList();
        var (number, size) = (Math.Max(queryModel.PageNumber, 1), queryModel.PageSize > 0 ? queryModel.PageSize : 20);
        return new(all.Skip((number - 1) * size).Take(size).ToList(), number, size, all.Count);
    }
}
