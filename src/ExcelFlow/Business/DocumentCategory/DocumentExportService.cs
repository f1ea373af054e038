/*
 * Builds the stock-issue sheet and the library-statistics sheets. Table is the shared writer: it
 * puts the "STT" header first and a 1-based running number before each row its row function
 * returns, then hands everything to ExcelHelper.WriteExcelTable. The other report services in this
 * folder call it too. DocumentTable fixes one column set for statistic document rows. The issue
 * report queries the database itself, while the other exports only reshape the Data list of an
 * ILibraryStatisticService call.
 */
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IDocumentExportService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, StockInventoryLineQueryModel queryModel);
    Task<MemoryStream> GetFileExcelDeliveredExport(Guid applicationId, ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel);
    Task<MemoryStream> GetFileExcelReaderBorrow(Guid applicationId, ThongKeTongSoDKCBDangChoMuonQueryModel queryModel);
    Task<MemoryStream> GetFileExcelReaderTypedocs(Guid applicationId, DKCBDanhMucSoQueryModel queryModel);
    Task<MemoryStream> GetFileExcelReaderWarehouse(Guid applicationId, DKCBTheoKhoQueryModel queryModel);
    Task<MemoryStream> GetFileExcelMostCirculated(Guid applicationId);
    Task<MemoryStream> GetFileExcelNotCirculated(Guid applicationId, ThongKeTaiLieuKhongLuuThongQueryModel queryModel);
}

/// <summary>Stock issues; the other reports write the rows of the library statistics.</summary>
public class DocumentExportService(PlatformDbContext db, ILibraryStatisticService statistic) : IDocumentExportService
{
    /// <summary>A numbered table: headers separated by '|', "STT" first.</summary>
    internal static MemoryStream Table<T>(string title, string headers, IEnumerable<T> items, Func<T, object?[]> row) =>
        ExcelHelper.WriteExcelTable(title, ("STT|" + headers).Split('|'), items.Select((r, i) => row(r).Prepend(i + 1)));

    /// <summary>
    /// Used by the most-circulated, not-circulated, most-borrowed and most-read reports, so a
    /// column change here reaches each of them.
    /// </summary>
    internal static MemoryStream DocumentTable(string title, IEnumerable<StatisticDocumentRowModel> rows) =>
        Table(title, "Mã tài liệu|Tên tài liệu|Tác giả|Nhà xuất bản|Năm xuất bản|Loại tài liệu|Số bản|Số lượt mượn", rows,
            r => new object?[] { r.DocumentCode, r.DocumentName, r.Author, r.Publisher, r.PublishYear, r.ArchiveTypeName, r.CopyCount, r.LoanCount });

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, StockInventoryLineQueryModel queryModel)
    {
        var query = db.StockMoves.Where(m => m.ApplicationId == applicationId && m.VoucherType == "stock-export");
        // DateFrom compares the full timestamp, while DateTo compares only the move's date part,
        // so every move on the DateTo day is included whatever time DateTo carries.
        if (queryModel.DateFrom != null) query = query.Where(m => m.Date >= queryModel.DateFrom);
        if (queryModel.DateTo != null) query = query.Where(m => m.Date.Date <= queryModel.DateTo);
        if (queryModel.WarehouseId != null) query = query.Where(m => m.WarehouseId == queryModel.WarehouseId);
        // Only the lines are kept; each carries the node and quantity that the grouping below
        // needs.
        var lines = await query.Join(db.StockMoveLines, m => m.Id, l => l.StockMoveId, (m, l) => l).ToListAsync();
        // Loads every document node of the application, not only the ones the lines name. A line
        // whose node is not among them falls into the null group, which sorts first because null
        // orders before any name, and it shows a blank code and name.
        var documents = await db.Nodes.Where(n => n.ApplicationId == applicationId && n.Type == "document").ToDictionaryAsync(n => n.Id);
        // Example: two lines of one document with quantities 3 and 2 give a single row whose
        // issued quantity is 5.
        return Table("Báo cáo tài liệu xuất kho", "Mã tài liệu|Tên tài liệu|Số lượng xuất", lines.GroupBy(l => documents.GetValueOrDefault(l.NodeId))
            .OrderBy(g => g.Key?.Name), g => new object?[] { g.Key?.Code, g.Key?.Name, g.Sum(l => l.Quantity) });
    }

    /// <summary>
    /// These exports only map each statistic row's fields to columns in header order; the filtering
    /// and sorting come from the statistic service.
    /// </summary>
    public async Task<MemoryStream> GetFileExcelDeliveredExport(Guid applicationId, ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel) =>
        Table("Sổ giao nhận hồ sơ, tài liệu", "Ngày|Mã|Tên|Loại|Số lượng", (await statistic.GetListThongKeSoGiaoNhanHoSoTaiLieu(applicationId, queryModel)).Data,
            r => new object?[] { r.Date, r.Code, r.Name, r.TypeName, r.Quantity });

    public async Task<MemoryStream> GetFileExcelReaderBorrow(Guid applicationId, ThongKeTongSoDKCBDangChoMuonQueryModel queryModel) =>
        Table("Thống kê ĐKCB đang cho mượn", "Số ĐKCB|Mã tài liệu|Tên tài liệu|Kho|Mã bạn đọc|Tên bạn đọc|Ngày mượn|Hạn trả",
            (await statistic.GetListThongKeTongSoDKCBDangChoMuon(applicationId, queryModel)).Data,
            r => new object?[] { r.RegistrationNumber, r.DocumentCode, r.DocumentName, r.WarehouseName, r.ReaderCode, r.ReaderName, r.BorrowDate, r.DueDate });

    public async Task<MemoryStream> GetFileExcelReaderTypedocs(Guid applicationId, DKCBDanhMucSoQueryModel queryModel) =>
        Table("Thống kê ĐKCB theo loại tài liệu", "Mã loại|Loại tài liệu|Số ĐKCB", (await statistic.GetListThongKeDBCKDanhMucSo(applicationId, queryModel)).Data,
            r => new object?[] { r.Code, r.Name, r.Quantity });

    public async Task<MemoryStream> GetFileExcelReaderWarehouse(Guid applicationId, DKCBTheoKhoQueryModel queryModel) =>
        Table("Thống kê ĐKCB theo kho", "Mã kho|Kho|Số ĐKCB", (await statistic.GetListThongKeDBCKTheoKho(applicationId, queryModel)).Data,
            r => new object?[] { r.Code, r.Name, r.Quantity });

    /// <summary>
    /// Takes no query model, so the statistic service's own selection decides the rows.
    /// </summary>
    public async Task<MemoryStream> GetFileExcelMostCirculated(Guid applicationId) =>
        DocumentTable("Tài liệu lưu thông nhiều nhất", (await statistic.GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat(applicationId)).Data);

    public async Task<MemoryStream> GetFileExcelNotCirculated(Guid applicationId, ThongKeTaiLieuKhongLuuThongQueryModel queryModel) =>
        DocumentTable("Tài liệu không lưu thông", (await statistic.GetListThongKeTaiLieuKhongLuuThong(applicationId, queryModel)).Data);
}
