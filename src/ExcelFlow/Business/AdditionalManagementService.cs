/*
 * Two read-only helpers over the platform database. One parses an uploaded spreadsheet of document
 * rows into checked rows with per-row error text, without saving anything. The other counts, per
 * document, the lines of reservation and borrow orders in a date range and reports reservations as
 * a percentage of borrows.
 */
using System.Globalization;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExcelFlow.Business;

public interface IAdditionalManagementService
{
    Task<ResponseList<DocumentDataReadFromExcelResponseModel>> ReadDocumentDataFromExcel(Guid applicationId, IFormFile? file, Guid userId);
    Task<ResponseList<ThongKeTiLeDatMuonResponseModel>> GetListThongKeTiLeDatMuon(Guid applicationId, ThongKeTiLeDatMuonQueryModel queryModel);
}

public class AdditionalManagementService : IAdditionalManagementService
{
    private readonly PlatformDbContext _db;

    public AdditionalManagementService(PlatformDbContext db)
    {
        _db = db;
    }

    /// <summary>Reads TemplateDocumentImport.xlsx rows: title, author, publisher, year, ISBN, quantity, unit price. Nothing is saved.</summary>
    public async Task<ResponseList<DocumentDataReadFromExcelResponseModel>> ReadDocumentDataFromExcel(Guid applicationId, IFormFile? file, Guid userId)
    {
        // The upload is read fully into bytes and wrapped in a memory stream before parsing; each
        // sheet row maps to one response row and keeps its sheet row number.
        var rows = ExcelHelper.ReadRows(new MemoryStream(await ExcelHelper.ReadUpload(file))).Select(line =>
        {
            // Missing trailing cells read as empty, so a short row produces quantity and price
            // errors instead of an index failure.
            string Cell(int c) => c < line.Cells.Length ? line.Cells[c].Trim() : "";
            var errors = new List<string>();
            var row = new DocumentDataReadFromExcelResponseModel
            {
                Row = line.Row,
                Title = Cell(0),
                Author = Cell(1),
                Publisher = Cell(2),
                Isbn = Cell(4)
            };
            if (row.Title == "") errors.Add("Thiếu nhan đề");
            // Year is optional: a blank cell leaves PublishYear unset, while text such as "20x1"
            // adds an error.
            if (int.TryParse(Cell(3), NumberStyles.Integer, CultureInfo.InvariantCulture, out var year)) row.PublishYear = year;
            else if (Cell(3) != "") errors.Add("Năm xuất bản không hợp lệ");
            // Quantity must be a positive integer; 0, a blank cell or "abc" all add the error.
            if (int.TryParse(Cell(5), NumberStyles.Integer, CultureInfo.InvariantCulture, out var quantity) && quantity > 0) row.Quantity = quantity;
            else errors.Add("Số lượng không hợp lệ");
            if (decimal.TryParse(Cell(6), NumberStyles.Number, CultureInfo.InvariantCulture, out var price) && price >= 0) row.UnitPrice = price;
            else errors.Add("Đơn giá không hợp lệ");
            // Amount is computed for every row, rows with errors included; quantity 3 at unit
            // price 12.50 gives 37.50.
            row.Amount = row.Quantity * row.UnitPrice;
            // Errors are joined with "; " into one string, and a row without errors gets null,
            // which is how valid rows can be told apart.
            row.Error = errors.Count > 0 ? string.Join("; ", errors) : null;
            return row;
        }).ToList();
        return new ResponseList<DocumentDataReadFromExcelResponseModel>(rows);
    }

    /// <summary>Per document (a copy's ParentId): lines of "reservation" orders against lines of "borrow" orders in the period.</summary>
    public async Task<ResponseList<ThongKeTiLeDatMuonResponseModel>> GetListThongKeTiLeDatMuon(Guid applicationId, ThongKeTiLeDatMuonQueryModel queryModel)
    {
        // Only the two order types are counted; each date filter is added only when its bound is
        // given.
        var orders = _db.Orders.Where(o => o.ApplicationId == applicationId && (o.Type == "reservation" || o.Type == "borrow"));
        if (queryModel.DateFrom != null) orders = orders.Where(o => o.CreatedOnDate >= queryModel.DateFrom);
        // DateTo is compared with the date part, so orders at any time on the DateTo day are kept,
        // while DateFrom is compared with the full timestamp.
        if (queryModel.DateTo != null) orders = orders.Where(o => o.CreatedOnDate.Date <= queryModel.DateTo);
        // Each order line is joined to the copy node it names; lines whose copy has no parent or
        // belongs to another application drop out, and the copy's ParentId becomes the document
        // id.
        var lines = await (from o in orders
                           join l in _db.OrderLineItems on o.Id equals l.OrderId
                           join copy in _db.Nodes on l.NodeId equals copy.Id
                           where copy.ApplicationId == applicationId && copy.ParentId != null
                           select new { o.Type, DocumentId = copy.ParentId!.Value }).ToListAsync();
        var ids = lines.Select(l => l.DocumentId).Distinct().ToList();
        // Documents are loaded in one query by the distinct parent ids; a document that is not
        // found leaves Code and Name null in its row.
        var documents = await _db.Nodes.Where(n => n.ApplicationId == applicationId && ids.Contains(n.Id))
            .ToDictionaryAsync(n => n.Id);
        // Rows are sorted by reservation count, highest first, then by name.
        var rows = lines.GroupBy(l => l.DocumentId).Select(g =>
        {
            var reservations = g.Count(l => l.Type == "reservation");
            var loans = g.Count(l => l.Type == "borrow");
            var document = documents.GetValueOrDefault(g.Key);
            // Rate is reservations per borrow as a percentage: 3 reservations against 4 borrows
            // give 75.00, and no borrows gives null instead of dividing by zero.
            return new ThongKeTiLeDatMuonResponseModel
            {
                DocumentId = g.Key,
                Code = document?.Code,
                Name = document?.Name,
                ReservationCount = reservations,
                BorrowCount = loans,
                Rate = loans > 0 ? Math.Round(100m * reservations / loans, 2) : null
            };
        }).OrderByDescending(r => r.ReservationCount).ThenBy(r => r.Name).ToList();
        return new ResponseList<ThongKeTiLeDatMuonResponseModel>(rows);
    }
}
