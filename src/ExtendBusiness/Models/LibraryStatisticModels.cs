namespace GALREVAN.SLibrary.ExtendBusiness.Models;

/// <summary>A report period; both bounds are optional and inclusive (whole days).</summary>
public class StatisticPeriodQueryModel
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}

/// <summary>A row about one catalog record: what it is, how many copies it has and how often they were lent.</summary>
public class StatisticDocumentRowModel
{
    public Guid DocumentId { get; set; }
    public string? DocumentCode { get; set; }
    public string? DocumentName { get; set; }
    public string? Author { get; set; }
    public string? Publisher { get; set; }
    public string? PublishYear { get; set; }
    public string? ArchiveTypeName { get; set; }
    public int CopyCount { get; set; }
    public int LoanCount { get; set; }
}

/// <summary>A row about one category (reader type, card type, archive type or warehouse); Id null: none given.</summary>
public class StatisticCategoryRowModel
{
    public Guid? Id { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
}

public class ThongKeSachMuonVaDocNhieuNhatQueryModel : StatisticPeriodQueryModel
{
    public Guid? ArchiveTypeId { get; set; }
}

public class ThongKeSachMuonVaDocNhieuNhatResponseModel : StatisticDocumentRowModel
{
}

public class BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel : StatisticDocumentRowModel
{
}

public class ThongKeTaiLieuKhongLuuThongQueryModel : StatisticPeriodQueryModel
{
}

public class ThongKeTaiLieuKhongLuuThongResponseModel : StatisticDocumentRowModel
{
}

public class ThongKeLuotMuonTaiLieuResponseModel : StatisticDocumentRowModel
{
}

public class ThongKeSoGiaoNhanHoSoTaiLieuQueryModel : StatisticPeriodQueryModel
{
}

public class ThongKeSoGiaoNhanHoSoTaiLieuResponseModel
{
    public Guid Id { get; set; }
    public DateTime Date { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    /// <summary>"Tài liệu" (document) or "Hồ sơ" (filenet record).</summary>
    public string? TypeName { get; set; }
    /// <summary>Its child nodes (a document's copies), at least 1: the node itself.</summary>
    public int Quantity { get; set; }
}

public class ThongKeTongSoDKCBDangChoMuonQueryModel
{
    public Guid? WarehouseId { get; set; }
}

public class ThongKeTongSoDKCBDangChoMuonResponseModel
{
    public Guid CopyId { get; set; }
    public string? RegistrationNumber { get; set; }
    public string? DocumentCode { get; set; }
    public string? DocumentName { get; set; }
    public string? WarehouseName { get; set; }
    public string? ReaderCode { get; set; }
    public string? ReaderName { get; set; }
    public DateTime BorrowDate { get; set; }
    public DateTime? DueDate { get; set; }
}

public class ThongKeSoLuongDocGiaCapTheQueryModel : StatisticPeriodQueryModel
{
}

/// <summary>A reader type and the readers of it issued a card in the period.</summary>
public class ThongKeSoLuongDocGiaCapTheResponseModel : StatisticCategoryRowModel
{
    public int Quantity { get; set; }
}

public class ThongKeTienCocPhatQueryModel : StatisticPeriodQueryModel
{
}

public class ThongKeTienCocPhatResponseModel
{
    public Guid ReaderId { get; set; }
    public string? ReaderCode { get; set; }
    public string? ReaderName { get; set; }
    public decimal DepositAmount { get; set; }
    public decimal FineAmount { get; set; }
    public decimal TotalAmount { get; set; }
}

public class ThongKeTheoLoaiTheQueryModel
{
    public Guid? ReaderTypeId { get; set; }
}

/// <summary>A card type and its readers.</summary>
public class ThongKeTheoLoaiTheResponseModel : StatisticCategoryRowModel
{
    public int Quantity { get; set; }
}

public class ThongKeBanDocKhongLuuThongResponseModel
{
    public Guid ReaderId { get; set; }
    public string? ReaderCode { get; set; }
    public string? ReaderName { get; set; }
    public string? ReaderTypeName { get; set; }
    public string? CardTypeName { get; set; }
    public DateTime? CardIssueDate { get; set; }
    public DateTime? CardExpiryDate { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
}

public class ThongKeGhiMuonResponseModel
{
    public int Year { get; set; }
    public int Month { get; set; }
    public int LoanCount { get; set; }
}

public class ThongKeTinhHinhPhucVuQueryModel : StatisticPeriodQueryModel
{
}

/// <summary>A reader type: readers who borrowed, loans made and loans returned in the period.</summary>
public class ThongKeTinhHinhPhucVuResponseModel : StatisticCategoryRowModel
{
    public int ReaderCount { get; set; }
    public int LoanCount { get; set; }
    public int ReturnCount { get; set; }
}

public class ThongKeSuDungTaiLieuQueryModel : StatisticPeriodQueryModel
{
}

/// <summary>An archive type: loans in the period and the distinct documents they touched.</summary>
public class ThongKeSuDungTaiLieuResponseModel : StatisticCategoryRowModel
{
    public int DocumentCount { get; set; }
    public int LoanCount { get; set; }
}

/// <summary>Bounds the catalog records' creation date.</summary>
public class ThongKeTaiLieuQueryModel : StatisticPeriodQueryModel
{
}

/// <summary>An archive type: its catalog records and their copies.</summary>
public class ThongKeTaiLieuESResponseModel : StatisticCategoryRowModel
{
    public int DocumentCount { get; set; }
    public int CopyCount { get; set; }
}
