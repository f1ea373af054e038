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

/// <summary>
/// The statistics of one application, computed in memory from its platform rows: loans are the lines of
/// its "borrow" orders, each with its copy, the copy's document and the reader.
/// </summary>
public class LibraryStatisticService : ILibraryStatisticService
{
    private readonly PlatformDbContext _db;

    public LibraryStatisticService(PlatformDbContext db)
    {
        _db = db;
    }

    private sealed record Loan(OrderLineItemEntity Line, Guid ReaderId, NodeEntity? Copy, NodeEntity? Document, ResPartnerEntity? Reader);

    private sealed class Library
    {
        public List<NodeEntity> Documents = new();
        public List<NodeEntity> Copies = new();
        public List<ResPartnerEntity> Readers = new();
        public Dictionary<Guid, BaseCategoryEntity> Categories = new();
        public List<Loan> Loans = new();
        public ILookup<Guid?, NodeEntity> CopiesOf = Enumerable.Empty<NodeEntity>().ToLookup(n => n.ParentId);
        public Dictionary<Guid, NodeEntity> Nodes = new();

        public NodeEntity? DocumentOf(NodeEntity? copy) => copy?.ParentId is Guid parent ? Nodes.GetValueOrDefault(parent) : null;

        public string? CategoryName(Guid? id) => id is Guid key ? Categories.GetValueOrDefault(key)?.Name : null;
    }

    private async Task<Library> LoadAsync(Guid applicationId)
    {
        var nodes = await _db.Nodes.Where(n => n.ApplicationId == applicationId && (n.Type == "document" || n.Type == "individual")).ToListAsync();
        var lib = new Library
        {
            Documents = nodes.Where(n => n.Type == "document").ToList(),
            Copies = nodes.Where(n => n.Type == "individual").ToList(),
            Readers = await _db.ResPartners.Where(p => p.ApplicationId == applicationId && p.Type == "reader").ToListAsync(),
            Categories = await _db.BaseCategories.Where(c => c.ApplicationId == applicationId).ToDictionaryAsync(c => c.Id),
            Nodes = nodes.ToDictionary(n => n.Id)
        };
        lib.CopiesOf = lib.Copies.ToLookup(c => c.ParentId);
        var readers = lib.Readers.ToDictionary(r => r.Id);
        var lines = await (from o in _db.Orders
                           join l in _db.OrderLineItems on o.Id equals l.OrderId
                           where o.ApplicationId == applicationId && o.Type == "borrow"
                           select new { Line = l, o.PartnerId }).ToListAsync();
        lib.Loans = lines.Select(x =>
        {
            var copy = lib.Nodes.GetValueOrDefault(x.Line.NodeId);
            return new Loan(x.Line, x.PartnerId, copy, lib.DocumentOf(copy), readers.GetValueOrDefault(x.PartnerId));
        }).ToList();
        return lib;
    }

    private static bool In(DateTime? date, DateTime? from, DateTime? to) =>
        date != null && (from == null || date.Value.Date >= from.Value.Date) && (to == null || date.Value.Date <= to.Value.Date);

    private static Guid? MetaId(NodeEntity? node, string key) =>
        node != null && node.Metadata.TryGetValue(key, out var value) && Guid.TryParse(value, out var id) ? id : null;

    private static string? Meta(NodeEntity node, string key) => node.Metadata.GetValueOrDefault(key);

    private static ResponseList<T> ByCategory<T, TItem>(Library lib, IEnumerable<TItem> items, Func<TItem, Guid?> key, Action<T, List<TItem>> fill)
        where T : StatisticCategoryRowModel, new() =>
        new(items.GroupBy(key).Select(g =>
        {
            var category = g.Key is Guid id ? lib.Categories.GetValueOrDefault(id) : null;
            var row = new T { Id = g.Key, Code = category?.Code, Name = category?.Name };
            fill(row, g.ToList());
            return row;
        }).OrderBy(r => r.Name == null).ThenBy(r => r.Name).ToList());

    private static T DocumentRow<T>(Library lib, NodeEntity document, int loanCount) where T : StatisticDocumentRowModel, new() => new()
    {
        DocumentId = document.Id,
        DocumentCode = document.Code,
        DocumentName = document.Name,
        Author = Meta(document, "Author"),
        Publisher = Meta(document, "Publisher"),
        PublishYear = Meta(document, "PublishYear"),
        ArchiveTypeName = lib.CategoryName(MetaId(document, "ArchiveTypeId")),
        CopyCount = lib.CopiesOf[document.Id].Count(),
        LoanCount = loanCount
    };

    private static ResponseList<T> MostLent<T>(Library lib, IEnumerable<Loan> loans) where T : StatisticDocumentRowModel, new() =>
        new(loans.Where(l => l.Document != null).GroupBy(l => l.Document!.Id)
            .Select(g => DocumentRow<T>(lib, g.First().Document!, g.Count()))
            .OrderByDescending(r => r.LoanCount).ThenBy(r => r.DocumentName).ToList());

    public async Task<ResponseList<ThongKeSachMuonVaDocNhieuNhatResponseModel>> GetListThongKeSachMuonVaDocNhieuNhat(Guid applicationId, ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return MostLent<ThongKeSachMuonVaDocNhieuNhatResponseModel>(lib, lib.Loans.Where(l => In(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo) &&
            (queryModel.ArchiveTypeId == null || MetaId(l.Document, "ArchiveTypeId") == queryModel.ArchiveTypeId)));
    }

    public async Task<ResponseList<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>> GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat(Guid applicationId)
    {
        var lib = await LoadAsync(applicationId);
        return MostLent<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>(lib, lib.Loans);
    }

    public async Task<ResponseList<ThongKeLuotMuonTaiLieuResponseModel>> GetListThongKeLuotMuonTaiLieu(Guid applicationId, OrderLineItemQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        var text = queryModel.TextSearch?.Trim() ?? "";
        return MostLent<ThongKeLuotMuonTaiLieuResponseModel>(lib, lib.Loans.Where(l => In(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo) &&
            (queryModel.PartnerId == null || l.ReaderId == queryModel.PartnerId) &&
            ((l.Document?.Name ?? "").Contains(text, StringComparison.OrdinalIgnoreCase) || (l.Document?.Code ?? "").Contains(text, StringComparison.OrdinalIgnoreCase))));
    }

    public async Task<ResponseList<ThongKeTaiLieuKhongLuuThongResponseModel>> GetListThongKeTaiLieuKhongLuuThong(Guid applicationId, ThongKeTaiLieuKhongLuuThongQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        var lent = lib.Loans.Where(l => In(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo)).Select(l => l.Document?.Id).ToHashSet();
        return new(lib.Documents.Where(d => !lent.Contains(d.Id)).Select(d => DocumentRow<ThongKeTaiLieuKhongLuuThongResponseModel>(lib, d, 0))
            .OrderBy(r => r.DocumentCode).ThenBy(r => r.DocumentName).ToList());
    }

    public async Task<ResponseList<ThongKeSoGiaoNhanHoSoTaiLieuResponseModel>> GetListThongKeSoGiaoNhanHoSoTaiLieu(Guid applicationId, ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel)
    {
        var nodes = await _db.Nodes.Where(n => n.ApplicationId == applicationId && (n.Type == "document" || n.Type == "filenet-record")).ToListAsync();
        var children = await _db.Nodes.Where(n => n.ApplicationId == applicationId && n.ParentId != null)
            .GroupBy(n => n.ParentId).Select(g => new { g.Key, Count = g.Count() }).ToDictionaryAsync(g => g.Key!.Value, g => g.Count);
        return new(nodes.Where(n => In(n.CreatedOnDate, queryModel.DateFrom, queryModel.DateTo)).OrderBy(n => n.CreatedOnDate)
            .Select(n => new ThongKeSoGiaoNhanHoSoTaiLieuResponseModel
            {
                Id = n.Id,
                Date = n.CreatedOnDate,
                Code = n.Code,
                Name = n.Name,
                TypeName = n.Type == "document" ? "Tài liệu" : "Hồ sơ",
                Quantity = Math.Max(1, children.GetValueOrDefault(n.Id))
            }).ToList());
    }

    public async Task<ResponseList<ThongKeTongSoDKCBDangChoMuonResponseModel>> GetListThongKeTongSoDKCBDangChoMuon(Guid applicationId, ThongKeTongSoDKCBDangChoMuonQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return new(lib.Loans.Where(l => l.Line.ReturnDate == null && l.Copy != null &&
                (queryModel.WarehouseId == null || MetaId(l.Copy, "WarehouseId") == queryModel.WarehouseId))
            .Select(l => new ThongKeTongSoDKCBDangChoMuonResponseModel
            {
                CopyId = l.Copy!.Id,
                RegistrationNumber = l.Copy.Code,
                DocumentCode = l.Document?.Code,
                DocumentName = l.Document?.Name ?? l.Copy.Name,
                WarehouseName = lib.CategoryName(MetaId(l.Copy, "WarehouseId")),
                ReaderCode = l.Reader?.Code,
                ReaderName = l.Reader?.Name,
                BorrowDate = l.Line.BorrowDate,
                DueDate = l.Line.DueDate
            }).OrderBy(r => r.RegistrationNumber).ToList());
    }

    public async Task<ResponseList<ThongKeSoLuongDocGiaCapTheResponseModel>> GetListThongKeSoLuongDocGiaCapThe(Guid applicationId, ThongKeSoLuongDocGiaCapTheQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory<ThongKeSoLuongDocGiaCapTheResponseModel, ResPartnerEntity>(lib,
            lib.Readers.Where(r => In(r.CardIssueDate, queryModel.DateFrom, queryModel.DateTo)), r => r.ReaderTypeId, (row, g) => row.Quantity = g.Count);
    }

    public async Task<ResponseList<ThongKeTheoLoaiTheResponseModel>> GetListThongKeTheoLoaiThe(Guid applicationId, ThongKeTheoLoaiTheQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory<ThongKeTheoLoaiTheResponseModel, ResPartnerEntity>(lib,
            lib.Readers.Where(r => queryModel.ReaderTypeId == null || r.ReaderTypeId == queryModel.ReaderTypeId), r => r.CardTypeId, (row, g) => row.Quantity = g.Count);
    }

    public async Task<ResponseList<ThongKeTienCocPhatResponseModel>> GetListThongKeTienCocPhat(Guid applicationId, ThongKeTienCocPhatQueryModel queryModel)
    {
        var payments = await _db.OrderPayments.Where(p => p.ApplicationId == applicationId && (p.Type == "deposit" || p.Type == "fine")).ToListAsync();
        var readers = await _db.ResPartners.Where(p => p.ApplicationId == applicationId).ToDictionaryAsync(p => p.Id);
        return new(payments.Where(p => In(p.CreatedOnDate, queryModel.DateFrom, queryModel.DateTo)).GroupBy(p => p.PartnerId)
            .Select(g => new ThongKeTienCocPhatResponseModel
            {
                ReaderId = g.Key,
                ReaderCode = readers.GetValueOrDefault(g.Key)?.Code,
                ReaderName = readers.GetValueOrDefault(g.Key)?.Name,
                DepositAmount = g.Where(p => p.Type == "deposit").Sum(p => p.Amount),
                FineAmount = g.Where(p => p.Type == "fine").Sum(p => p.Amount),
                TotalAmount = g.Sum(p => p.Amount)
            }).OrderBy(r => r.ReaderCode).ToList());
    }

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

    public async Task<ResponseList<ThongKeGhiMuonResponseModel>> GetListThongKeGhiMuon(Guid applicationId)
    {
        var lib = await LoadAsync(applicationId);
        return new(lib.Loans.GroupBy(l => new { l.Line.BorrowDate.Year, l.Line.BorrowDate.Month }).OrderBy(g => g.Key.Year).ThenBy(g => g.Key.Month)
            .Select(g => new ThongKeGhiMuonResponseModel { Year = g.Key.Year, Month = g.Key.Month, LoanCount = g.Count() }).ToList());
    }

    public async Task<ResponseList<ThongKeTinhHinhPhucVuResponseModel>> GetListThongKeTinhHinhPhucVu(Guid applicationId, ThongKeTinhHinhPhucVuQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        bool Lent(Loan l) => In(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo);
        bool Returned(Loan l) => In(l.Line.ReturnDate, queryModel.DateFrom, queryModel.DateTo);
        return ByCategory<ThongKeTinhHinhPhucVuResponseModel, Loan>(lib, lib.Loans.Where(l => Lent(l) || Returned(l)), l => l.Reader?.ReaderTypeId, (row, g) =>
        {
            row.ReaderCount = g.Select(l => l.ReaderId).Distinct().Count();
            row.LoanCount = g.Count(Lent);
            row.ReturnCount = g.Count(Returned);
        });
    }

    public async Task<ResponseList<ThongKeSuDungTaiLieuResponseModel>> GetListThongKeSuDungTaiLieu(Guid applicationId, ThongKeSuDungTaiLieuQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory<ThongKeSuDungTaiLieuResponseModel, Loan>(lib, lib.Loans.Where(l => In(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo)),
            l => MetaId(l.Document, "ArchiveTypeId"), (row, g) =>
            {
                row.DocumentCount = g.Select(l => l.Document?.Id).Distinct().Count();
                row.LoanCount = g.Count;
            });
    }

    public async Task<ResponseList<ThongKeTaiLieuESResponseModel>> GetListThongKeTaiLieu(Guid applicationId, ThongKeTaiLieuQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory<ThongKeTaiLieuESResponseModel, NodeEntity>(lib, lib.Documents.Where(d => In(d.CreatedOnDate, queryModel.DateFrom, queryModel.DateTo)),
            d => MetaId(d, "ArchiveTypeId"), (row, g) =>
            {
                row.DocumentCount = g.Count;
                row.CopyCount = g.Sum(d => lib.CopiesOf[d.Id].Count());
            });
    }

    public async Task<ResponseList<DKCBTheoKhoResponseModel>> GetListThongKeDBCKTheoKho(Guid applicationId, DKCBTheoKhoQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory<DKCBTheoKhoResponseModel, NodeEntity>(lib,
            lib.Copies.Where(c => queryModel.ArchiveTypeId == null || MetaId(lib.DocumentOf(c), "ArchiveTypeId") == queryModel.ArchiveTypeId),
            c => MetaId(c, "WarehouseId"), (row, g) => row.Quantity = g.Count);
    }

    public async Task<ResponseList<DKCBDanhMucSoResponseModel>> GetListThongKeDBCKDanhMucSo(Guid applicationId, DKCBDanhMucSoQueryModel queryModel)
    {
        var lib = await LoadAsync(applicationId);
        return ByCategory<DKCBDanhMucSoResponseModel, NodeEntity>(lib,
            lib.Copies.Where(c => queryModel.WarehouseId == null || MetaId(c, "WarehouseId") == queryModel.WarehouseId),
            c => MetaId(lib.DocumentOf(c), "ArchiveTypeId"), (row, g) => row.Quantity = g.Count);
    }
}
