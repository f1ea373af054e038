/*
 * Builds library statistic reports for one application. Most methods call LoadAsync, which reads
 * documents, copies, readers, categories and borrow-order lines into a per-call Library, turning
 * each order line into a Loan tied to its copy, the copy's parent document and the reader. The
 * report is then filtered, grouped and sorted in memory. In applies an optional whole-day period,
 * MetaId reads Guid ids from node metadata, ByCategory turns groups into named category rows, and
 * MostLent ranks documents by loan count. The receipt register and the deposit/fine report query
 * the context directly instead.
 */
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities;
using GALREVAN.Platform;
using GALREVAN.ResContacts.Entities;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExtendBusiness;

public interface ILibraryStatisticService
{
    Task<ResponseList<ThongKeSachMuonVaDocNhieuNhatResponseModel>> GetListThongKeSachMuonVaDocNhieuNhat(Guid applicationId, ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel);
    Task<ResponseList<ThongKeSoGiaoNhanHoSoTaiLieuResponseModel>> GetListThongKeSoGiaoNhanHoSoTaiLieu(Guid applicationId, ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel);
    Task<ResponseList<ThongKeTongSoDKCBDangChoMuonResponseModel>> GetListThongKeTongSoDKCBDangChoMuon(Guid applicationId, ThongKeTongSoDKCBDangChoMuonQueryModel queryModel);
    Task<ResponseList<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>> GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat(Guid applicationId);
    Task<ResponseList<ThongKeSoLuongDocGiaCapTheResponseModel>> GetListThongKeSoLuongDocGiaCapThe(Guid applicationId, ThongKeSoLuongDocGiaCapTheQueryModel queryModel);
    Task<ResponseList<ThongKeTienCocPhatResponseModel>> GetListThongKeTienCocPhat(Guid applicationId, ThongKeTienCocPhatQueryModel queryModel);
    Task<ResponseList<ThongKeTheoLoaiTheResponseModel>> GetListThongKeTheoLoaiThe(Guid applicationId, ThongKeTheoLoaiTheQueryModel queryModel);
    Task<ResponseList<ThongKeBanDocKhongLuuThongResponseModel>> GetListThongKeBanDocKhongLuuThong(Guid applicationId);
    Task<ResponseList<ThongKeGhiMuonResponseModel>> GetListThongKeGhiMuon(Guid applicationId);
    Task<ResponseList<ThongKeTinhHinhPhucVuResponseModel>> GetListThongKeTinhHinhPhucVu(Guid applicationId, ThongKeTinhHinhPhucVuQueryModel queryModel);
    Task<ResponseList<ThongKeSuDungTaiLieuResponseModel>> GetListThongKeSuDungTaiLieu(Guid applicationId, ThongKeSuDungTaiLieuQueryModel queryModel);
    Task<ResponseList<ThongKeTaiLieuESResponseModel>> GetListThongKeTaiLieu(Guid applicationId, ThongKeTaiLieuQueryModel queryModel);
    Task<ResponseList<DKCBTheoKhoResponseModel>> GetListThongKeDBCKTheoKho(Guid applicationId, DKCBTheoKhoQueryModel queryModel);
    Task<ResponseList<DKCBDanhMucSoResponseModel>> GetListThongKeDBCKDanhMucSo(Guid applicationId, DKCBDanhMucSoQueryModel queryModel);
    Task<ResponseList<ThongKeTaiLieuKhongLuuThongResponseModel>> GetListThongKeTaiLieuKhongLuuThong(Guid applicationId, ThongKeTaiLieuKhongLuuThongQueryModel queryModel);
    Task<ResponseList<ThongKeLuotMuonTaiLieuResponseModel>> GetListThongKeLuotMuonTaiLieu(Guid applicationId, OrderLineItemQueryModel queryModel);
}

/// <summary>Computed in memory from the application's platform rows; a loan is a line of a "borrow" order.</summary>
public class LibraryStatisticService : ILibraryStatisticService
{
    /// <summary>
    /// Every query through this context filters on the application id, so one application's report
    /// never uses another's rows.
    /// </summary>
    private readonly PlatformDbContext _db;

    public LibraryStatisticService(PlatformDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Copy is null when the line's node is not a loaded document or copy node, and Document is
    /// null when the copy has no loaded parent. Reader is null when the order's partner is not one
    /// of the application's readers; ReaderId still keeps the order's partner id.
    /// </summary>
    private sealed record Loan(OrderLineItemEntity Line, Guid ReaderId, NodeEntity? Copy, NodeEntity? Document, ResPartnerEntity? Reader);

    private sealed class Library
    {
        public Dictionary<Guid, NodeEntity> Nodes = new();
        public List<ResPartnerEntity> Readers = new();
        public Dictionary<Guid, BaseCategoryEntity> Categories = new();
        public List<Loan> Loans = new();
        /// <summary>
        /// Documents and Copies filter Nodes by type again on every enumeration.
        /// </summary>
        public IEnumerable<NodeEntity> Documents => Nodes.Values.Where(n => n.Type == "document");
        public IEnumerable<NodeEntity> Copies => Nodes.Values.Where(n => n.Type == "individual");
        private ILookup<Guid?, NodeEntity>? _copiesOf;
        /// <summary>
        /// The parent lookup is built on the first call and reused after that; a document with no
        /// copies gets an empty group, so its count is 0 rather than a missing-key error.
        /// </summary>
        public int CopyCount(Guid documentId) => (_copiesOf ??= Copies.ToLookup(c => c.ParentId))[documentId].Count();
        /// <summary>
        /// Null for a null copy, a copy without ParentId, or a parent outside the loaded nodes.
        /// </summary>
        public NodeEntity? DocumentOf(NodeEntity? copy) => copy?.ParentId is Guid parent ? Nodes.GetValueOrDefault(parent) : null;
        public string? CategoryName(Guid? id) => id is Guid key ? Categories.GetValueOrDefault(key)?.Name : null;
    }

    /// <summary>
    /// Nodes keeps only 'document' and 'individual' nodes, so a loan on any other kind of node ends
    /// up with null Copy and Document.
    /// </summary>
    private async Task<Library> LoadAsync(Guid applicationId)
    {
        var lib = new Library
        {
            Nodes = await _db.Nodes.Where(n => n.ApplicationId == applicationId && (n.Type == "document" || n.Type == "individual")).ToDictionaryAsync(n => n.Id),
            Readers = await _db.ResPartners.Where(p => p.ApplicationId == applicationId && p.Type == "reader").ToListAsync(),
            Categories = await _db.BaseCategories.Where(c => c.ApplicationId == applicationId).ToDictionaryAsync(c => c.Id)
        };
        // Each line of a 'borrow' order becomes one loan, so an order with three lines yields
        // three loans for the same reader; partners that are not of type 'reader' leave
        // Loan.Reader null.
        var lines = await (from o in _db.Orders
                           join l in _db.OrderLineItems on o.Id equals l.OrderId
                           where o.ApplicationId == applicationId && o.Type == "borrow"
                           select new { Line = l, o.PartnerId }).ToListAsync();
        var readers = lib.Readers.ToDictionary(r => r.Id);
        lib.Loans = lines.Select(x =>
        {
            var copy = lib.Nodes.GetValueOrDefault(x.Line.NodeId);
            return new Loan(x.Line, x.PartnerId, copy, lib.DocumentOf(copy), readers.GetValueOrDefault(x.PartnerId));
        }).ToList();
        return lib;
    }

    /// <summary>
    /// A null date is never in a period, even when both bounds are absent. Only the .Date parts are
    /// compared, so a DateTo at noon still includes a loan made at 23:59 that day.
    /// </summary>
    private static bool In(DateTime? date, StatisticPeriodQueryModel period) => date != null &&
        (period.DateFrom == null || date.Value.Date >= period.DateFrom.Value.Date) && (period.DateTo == null || date.Value.Date <= period.DateTo.Value.Date);

    /// <summary>
    /// Null when the node is null, the key is absent or the stored string is not a Guid; such nodes
    /// land in the no-category group.
    /// </summary>
    private static Guid? MetaId(NodeEntity? node, string key) =>
        node != null && node.Metadata.TryGetValue(key, out var value) && Guid.TryParse(value, out var id) ? id : null;

    private static Guid? ArchiveType(NodeEntity? document) => MetaId(document, "ArchiveTypeId");

    private static Guid? Warehouse(NodeEntity? copy) => MetaId(copy, "WarehouseId");

    /// <summary>One row per category that the items fall into (null: none), sorted by name.</summary>
    private static ResponseList<T> ByCategory<T, TItem>(Library lib, IEnumerable<TItem> items, Func<TItem, Guid?> key, Func<List<TItem>, T> row)
        where T : StatisticCategoryRowModel => new(items.GroupBy(key).Select(g =>
        {
            // An id with no matching category keeps its Id but gets null Code and Name. Rows then
            // sort named ones first by name, with all unnamed rows, including the no-category
            // group, last.
            var category = g.Key is Guid id ? lib.Categories.GetValueOrDefault(id) : null;
            // The row factory sets only the counts; Id, Code and Name are overwritten here from
            // the group key.
            var result = row(g.ToList());
            (result.Id, result.Code, result.Name) = (g.Key, category?.Code, category?.Name);
            return result;
        }).OrderBy(r => r.Name == null).ThenBy(r => r.Name).ToList());

    /// <summary>
    /// CopyCount counts all of the document's copies whatever the report's filters, while the loan
    /// count comes from the caller.
    /// </summary>
    private static T DocumentRow<T>(Library lib, NodeEntity document, int loanCount) where T : StatisticDocumentRowModel, new() => new()
    {
        DocumentId = document.Id,
        DocumentCode = document.Code,
        DocumentName = document.Name,
        Author = document.Metadata.GetValueOrDefault("Author"),
        Publisher = document.Metadata.GetValueOrDefault("Publisher"),
        PublishYear = document.Metadata.GetValueOrDefault("PublishYear"),
        ArchiveTypeName = lib.CategoryName(ArchiveType(document)),
        CopyCount = lib.CopyCount(document.Id),
        LoanCount = loanCount
    };

    /// <summary>The lent documents with their loans, most lent first.</summary>
    private static ResponseList<T> MostLent<T>(Library lib, IEnumerable<Loan> loans) where T : StatisticDocumentRowModel, new() =>
        new(loans.Where(l => l.Document != null).GroupBy(l => l.Document!)
            .Select(g => DocumentRow<T>(lib, g.Key, g.Count())).OrderByDescending(r => r.LoanCount).ThenBy(r => r.DocumentName).ToList());

    /// <summary>
    /// Loans are filtered by borrow date and, when given, by their document's archive type.
    /// MostLent then drops loans without a document and orders documents by loan count, then by
    /// name.
    /// </summary>
    public async Task<ResponseList<ThongKeSachMuonVaDocNhieuNhatResponseModel>> GetListThongKeSachMuonVaDocNhieuNhat(Guid applicationId, ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return MostLent<ThongKeSachMuonVaDocNhieuNhatResponseModel>(lib, lib.Loans.Where(l => In(l.Line.BorrowDate, queryModel) &&
            (queryModel.ArchiveTypeId == null || ArchiveType(l.Document) == queryModel.ArchiveTypeId)));
    }

    /// <summary>
    /// Uses every loan ever recorded, with no period or filter.
    /// </summary>
    public async Task<ResponseList<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>> GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat(Guid applicationId)
    {
        var lib = await LoadAsync(applicationId);
        return MostLent<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>(lib, lib.Loans);
    }

    public async Task<ResponseList<ThongKeLuotMuonTaiLieuResponseModel>> GetListThongKeLuotMuonTaiLieu(Guid applicationId, OrderLineItemQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        // In needs a StatisticPeriodQueryModel, so the query's date bounds are copied into one.
        var period = new StatisticPeriodQueryModel { DateFrom = queryModel.DateFrom, DateTo = queryModel.DateTo };
        // An empty search text matches every document, since Contains of an empty string is true;
        // otherwise the text must occur in the name or code, ignoring case.
        var text = queryModel.TextSearch?.Trim() ?? "";
        return MostLent<ThongKeLuotMuonTaiLieuResponseModel>(lib, lib.Loans.Where(l => In(l.Line.BorrowDate, period) &&
            (queryModel.PartnerId == null || l.ReaderId == queryModel.PartnerId) &&
            ((l.Document?.Name ?? "").Contains(text, StringComparison.OrdinalIgnoreCase) || (l.Document?.Code ?? "").Contains(text, StringComparison.OrdinalIgnoreCase))));
    }

    public async Task<ResponseList<ThongKeTaiLieuKhongLuuThongResponseModel>> GetListThongKeTaiLieuKhongLuuThong(Guid applicationId, ThongKeTaiLieuKhongLuuThongQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        // Loan.Document is the same object held in lib.Nodes, so documents match this set
        // directly; a document lent only outside the period counts as not circulated.
        var lent = lib.Loans.Where(l => In(l.Line.BorrowDate, queryModel)).Select(l => l.Document).ToHashSet();
        return new(lib.Documents.Where(d => !lent.Contains(d)).Select(d => DocumentRow<ThongKeTaiLieuKhongLuuThongResponseModel>(lib, d, 0))
            .OrderBy(r => r.DocumentCode).ThenBy(r => r.DocumentName).ToList());
    }

    /// <summary>
    /// Reads all the application's nodes itself rather than using LoadAsync, because it lists
    /// 'filenet-record' nodes and counts children of any type.
    /// </summary>
    public async Task<ResponseList<ThongKeSoGiaoNhanHoSoTaiLieuResponseModel>> GetListThongKeSoGiaoNhanHoSoTaiLieu(Guid applicationId, ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel)
    {
        var nodes = await _db.Nodes.Where(n => n.ApplicationId == applicationId).ToListAsync();
        var children = nodes.ToLookup(n => n.ParentId);
        // A record with three child nodes gets a Quantity of 3, and one with none gets 1; rows run
        // in creation order.
        return new(nodes.Where(n => (n.Type == "document" || n.Type == "filenet-record") && In(n.CreatedOnDate, queryModel)).OrderBy(n => n.CreatedOnDate)
            .Select(n => new ThongKeSoGiaoNhanHoSoTaiLieuResponseModel
            {
                Id = n.Id,
                Date = n.CreatedOnDate,
                Code = n.Code,
                Name = n.Name,
                TypeName = n.Type == "document" ? "Tài liệu" : "Hồ sơ",
                Quantity = Math.Max(1, children[n.Id].Count())
            }).ToList());
    }

    /// <summary>
    /// A loan is open while its line has no ReturnDate, and each open line gives one row, so a copy
    /// on two unreturned lines appears twice. Lines without a loaded copy are skipped, and the
    /// document name falls back to the copy's own name.
    /// </summary>
    public async Task<ResponseList<ThongKeTongSoDKCBDangChoMuonResponseModel>> GetListThongKeTongSoDKCBDangChoMuon(Guid applicationId, ThongKeTongSoDKCBDangChoMuonQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return new(lib.Loans.Where(l => l.Line.ReturnDate == null && l.Copy != null && (queryModel.WarehouseId == null || Warehouse(l.Copy) == queryModel.WarehouseId))
            .Select(l => new ThongKeTongSoDKCBDangChoMuonResponseModel
            {
                CopyId = l.Copy!.Id,
                RegistrationNumber = l.Copy.Code,
                DocumentCode = l.Document?.Code,
                DocumentName = l.Document?.Name ?? l.Copy.Name,
                WarehouseName = lib.CategoryName(Warehouse(l.Copy)),
                ReaderCode = l.Reader?.Code,
                ReaderName = l.Reader?.Name,
                BorrowDate = l.Line.BorrowDate,
                DueDate = l.Line.DueDate
            }).OrderBy(r => r.RegistrationNumber).ToList());
    }

    /// <summary>
    /// Readers without a card issue date never fall in the period; the rest are grouped by reader
    /// type.
    /// </summary>
    public async Task<ResponseList<ThongKeSoLuongDocGiaCapTheResponseModel>> GetListThongKeSoLuongDocGiaCapThe(Guid applicationId, ThongKeSoLuongDocGiaCapTheQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory(lib, lib.Readers.Where(r => In(r.CardIssueDate, queryModel)), r => r.ReaderTypeId,
            g => new ThongKeSoLuongDocGiaCapTheResponseModel { Quantity = g.Count });
    }

    /// <summary>
    /// No period applies here: readers, optionally of one reader type, are grouped by card type.
    /// </summary>
    public async Task<ResponseList<ThongKeTheoLoaiTheResponseModel>> GetListThongKeTheoLoaiThe(Guid applicationId, ThongKeTheoLoaiTheQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory(lib, lib.Readers.Where(r => queryModel.ReaderTypeId == null || r.ReaderTypeId == queryModel.ReaderTypeId), r => r.CardTypeId,
            g => new ThongKeTheoLoaiTheResponseModel { Quantity = g.Count });
    }

    /// <summary>
    /// Only 'deposit' and 'fine' payments are loaded, so TotalAmount equals DepositAmount plus
    /// FineAmount: a deposit of 100 and a fine of 20 give 120.
    /// </summary>
    public async Task<ResponseList<ThongKeTienCocPhatResponseModel>> GetListThongKeTienCocPhat(Guid applicationId, ThongKeTienCocPhatQueryModel queryModel)
    {
        var payments = await _db.OrderPayments.Where(p => p.ApplicationId == applicationId && (p.Type == "deposit" || p.Type == "fine")).ToListAsync();
        // Partners of any type are looked up here, unlike in LoadAsync; a payer missing from the
        // map gets a null code and name, and null codes sort first.
        var readers = await _db.ResPartners.Where(p => p.ApplicationId == applicationId).ToDictionaryAsync(p => p.Id);
        return new(payments.Where(p => In(p.CreatedOnDate, queryModel)).GroupBy(p => p.PartnerId).Select(g => new ThongKeTienCocPhatResponseModel
        {
            ReaderId = g.Key,
            ReaderCode = readers.GetValueOrDefault(g.Key)?.Code,
            ReaderName = readers.GetValueOrDefault(g.Key)?.Name,
            DepositAmount = g.Where(p => p.Type == "deposit").Sum(p => p.Amount),
            FineAmount = g.Where(p => p.Type == "fine").Sum(p => p.Amount),
            TotalAmount = g.Sum(p => p.Amount)
        }).OrderBy(r => r.ReaderCode).ToList());
    }

    /// <summary>
    /// A reader counts as not circulating only if no borrow-order line, in any period, names them
    /// as partner.
    /// </summary>
    public async Task<ResponseList<ThongKeBanDocKhongLuuThongResponseModel>> GetListThongKeBanDocKhongLuuThong(Guid applicationId)
    {
        var lib = await LoadAsync(applicationId);
        var borrowers = lib.Loans.Select(l => l.ReaderId).ToHashSet();
        return new(lib.Readers.Where(r => !borrowers.Contains(r.Id)).OrderBy(r => r.Code).Select(r => new ThongKeBanDocKhongLuuThongResponseModel
        {
            ReaderId = r.Id,
            ReaderCode = r.Code,
            ReaderName = r.Name,
            ReaderTypeName = lib.CategoryName(r.ReaderTypeId),
            CardTypeName = lib.CategoryName(r.CardTypeId),
            CardIssueDate = r.CardIssueDate,
            CardExpiryDate = r.CardExpiryDate,
            Phone = r.Phone,
            Email = r.Email
        }).ToList());
    }

    /// <summary>
    /// Months without loans produce no row; tuple keys sort by year, then month, so rows run in
    /// date order.
    /// </summary>
    public async Task<ResponseList<ThongKeGhiMuonResponseModel>> GetListThongKeGhiMuon(Guid applicationId)
    {
        var lib = await LoadAsync(applicationId);
        return new(lib.Loans.GroupBy(l => (l.Line.BorrowDate.Year, l.Line.BorrowDate.Month)).OrderBy(g => g.Key)
            .Select(g => new ThongKeGhiMuonResponseModel { Year = g.Key.Year, Month = g.Key.Month, LoanCount = g.Count() }).ToList());
    }

    public async Task<ResponseList<ThongKeTinhHinhPhucVuResponseModel>> GetListThongKeTinhHinhPhucVu(Guid applicationId, ThongKeTinhHinhPhucVuQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        // A loan enters the report if it was borrowed or returned in the period. LoanCount and
        // ReturnCount each test only their own date, so a loan both borrowed and returned in the
        // period counts in both. Loans whose partner is not a loaded reader go to the no-category
        // row.
        bool Lent(Loan l) => In(l.Line.BorrowDate, queryModel);
        bool Returned(Loan l) => In(l.Line.ReturnDate, queryModel);
        return ByCategory(lib, lib.Loans.Where(l => Lent(l) || Returned(l)), l => l.Reader?.ReaderTypeId, g => new ThongKeTinhHinhPhucVuResponseModel
        {
            ReaderCount = g.Select(l => l.ReaderId).Distinct().Count(),
            LoanCount = g.Count(Lent),
            ReturnCount = g.Count(Returned)
        });
    }

    /// <summary>
    /// A loan without a document or archive type goes to the no-category row.
    /// </summary>
    public async Task<ResponseList<ThongKeSuDungTaiLieuResponseModel>> GetListThongKeSuDungTaiLieu(Guid applicationId, ThongKeSuDungTaiLieuQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory(lib, lib.Loans.Where(l => In(l.Line.BorrowDate, queryModel)), l => ArchiveType(l.Document),
            g => new ThongKeSuDungTaiLieuResponseModel { DocumentCount = g.Select(l => l.Document).Distinct().Count(), LoanCount = g.Count });
    }

    /// <summary>
    /// CopyCount adds up every copy of each counted document, because the copies themselves are not
    /// date-filtered.
    /// </summary>
    public async Task<ResponseList<ThongKeTaiLieuESResponseModel>> GetListThongKeTaiLieu(Guid applicationId, ThongKeTaiLieuQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory(lib, lib.Documents.Where(d => In(d.CreatedOnDate, queryModel)), ArchiveType,
            g => new ThongKeTaiLieuESResponseModel { DocumentCount = g.Count, CopyCount = g.Sum(d => lib.CopyCount(d.Id)) });
    }

    /// <summary>
    /// With an archive type filter, a copy whose parent document is missing or has no archive type
    /// gets a null type and is left out.
    /// </summary>
    public async Task<ResponseList<DKCBTheoKhoResponseModel>> GetListThongKeDBCKTheoKho(Guid applicationId, DKCBTheoKhoQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory(lib, lib.Copies.Where(c => queryModel.ArchiveTypeId == null || ArchiveType(lib.DocumentOf(c)) == queryModel.ArchiveTypeId), Warehouse,
            g => new DKCBTheoKhoResponseModel { Quantity = g.Count });
    }

    /// <summary>
    /// Copies whose parent document is missing fall into the no-category row.
    /// </summary>
    public async Task<ResponseList<DKCBDanhMucSoResponseModel>> GetListThongKeDBCKDanhMucSo(Guid applicationId, DKCBDanhMucSoQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory(lib, lib.Copies.Where(c => queryModel.WarehouseId == null || Warehouse(c) == queryModel.WarehouseId), c => ArchiveType(lib.DocumentOf(c)),
            g => new DKCBDanhMucSoResponseModel { Quantity = g.Count });
    }
}
