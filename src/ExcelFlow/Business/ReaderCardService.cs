/*
 * Exports, imports and prints readers and suppliers. Every list export goes through LoadAsync,
 * which fetches the partners of one type, applies the text, category and date filters in memory,
 * and maps each partner with its category names. ReaderRows and SupplierRows then number the rows
 * for the Excel, Word or PDF writers. Imports read the upload and check each row into a (reader,
 * fault, row) entry. They change the tracked entities only for rows without faults, and SaveAsync
 * saves once and reports the counts. Cards and the PDF list are drawn with PdfSharpCore through
 * DrawCards and WritePdfTable, which share Font and Fit.
 */
using System.Globalization;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Business;
using GALREVAN.Platform;
using GALREVAN.ResContacts.Entities;
using GALREVAN.ResContacts.Models;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SLibrary.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace GALREVAN.SLibrary.ExcelFlow.Business;

/// <summary>
/// SavedCount is the number of rows without faults; SkippedRows holds one "Dòng n: fault" text per
/// faulty row.
/// </summary>
public record ReaderImportResult(int SavedCount, List<string> SkippedRows);

public interface IReaderCardService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, ResPartnerQueryModel queryModel);
    Task<MemoryStream> GetFilePdf(Guid applicationId, ResPartnerQueryModel queryModel);
    Task<MemoryStream> GetInfoUserCard(Guid applicationId, string code);
    Task<ResponseObject<ReaderImportResult>> ImportRespartnerFromExcelAsync(Guid applicationId, IFormFile? file, RequestUser actor);
    Task<MemoryStream> GetFileTemplate();
    Task<MemoryStream> GetValidatedFile(Guid applicationId, IFormFile? file);
    Task<string> ExtractImagesAndUpdateRespartner(Guid applicationId, string zipFilePath, RequestUser actor);
    Task<MemoryStream> GetReaderCards(Guid applicationId, string? code, string option, string template);
    Task<MemoryStream> GetManyReaderCards(Guid applicationId, ReaderCardQueryModel queryModel, string option, string template);
    Task<MemoryStream> GetFilterRenewalExcel(Guid applicationId, ResPartnerQueryModel queryModel);
    Task<MemoryStream> GetFilterRenewalWord(Guid applicationId, ResPartnerQueryModel queryModel);
    Task<ResponseObject<ReaderImportResult>> ImportReaderCardFromExcelAsync(Guid applicationId, ReaderCardFileRequestModel model, RequestUser actor);
    Task<MemoryStream> GetSupplierExcelAsync(Guid applicationId, ResPartnerQueryModel queryModel);
    Task<MemoryStream> GetSupplierWordAsync(Guid applicationId, ResPartnerQueryModel queryModel);
    Task<ResponsePagination<ResPartnerViewModel>> GetManyReaderCardsByCodes(Guid applicationId, ResPartnerQueryModel queryModel, int? startCode, int? endCode);
}

public class ReaderCardService : IReaderCardService
{
    /// <summary>
    /// The partner types stored in Type, and the category group codes that ReaderTypeId and
    /// CardTypeId point into.
    /// </summary>
    private const string Reader = "reader", Supplier = "supplier", ReaderTypeGroup = "reader-type", CardTypeGroup = "card-type";
    private const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;
    /// <summary>
    /// Same order as ReaderRow's values. The PDF keeps only the first ten, and the profile sheet
    /// pairs each label after STT with its value.
    /// </summary>
    private static readonly string[] ReaderHeaders = { "STT", "Mã bạn đọc", "Họ và tên", "Ngày sinh", "Giới tính", "Loại bạn đọc", "Loại thẻ", "Ngày cấp thẻ", "Ngày hết hạn thẻ", "Điện thoại", "Email", "Địa chỉ" };
    private static readonly string[] SupplierHeaders = { "STT", "Mã nhà cung cấp", "Tên nhà cung cấp", "Điện thoại", "Email", "Địa chỉ" };
    /// <summary>
    /// Compared with the lower-cased extension of each zip entry.
    /// </summary>
    private static readonly string[] PhotoExtensions = { ".jpg", ".jpeg", ".png" };
    // The card layouts that "template" names: the card's size in points (85.6 x 54 mm).
    private static readonly Dictionary<string, XSize> CardTemplates = new(StringComparer.OrdinalIgnoreCase)
    {
        ["horizontal"] = new XSize(242.6, 153),
        ["vertical"] = new XSize(153, 242.6)
    };

    private readonly PlatformDbContext _db;
    private readonly IConfiguration _configuration;

    public ReaderCardService(PlatformDbContext db, IConfiguration configuration)
    {
        _db = db;
        _configuration = configuration;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, ResPartnerQueryModel queryModel) =>
        ExcelHelper.WriteExcelTable("DANH SÁCH BẠN ĐỌC", ReaderHeaders, ReaderRows(await LoadAsync(applicationId, Reader, queryModel)));

    /// <summary>
    /// The range keeps the first ten headers, leaving out email and address, and the ten widths sum
    /// to 720 points. The two extra row values are dropped when the cells are zipped with the
    /// widths.
    /// </summary>
    public async Task<MemoryStream> GetFilePdf(Guid applicationId, ResPartnerQueryModel queryModel) =>
        WritePdfTable("DANH SÁCH BẠN ĐỌC", ReaderHeaders[..10], ReaderRows(await LoadAsync(applicationId, Reader, queryModel)).ToList(),
            new double[] { 25, 60, 120, 60, 45, 90, 90, 65, 65, 70 });

    public async Task<MemoryStream> GetInfoUserCard(Guid applicationId, string code)
    {
        // Throws when no reader has this code.
        var reader = await FindReaderAsync(applicationId, code);
        // Only open loans: this reader's borrow tickets whose line has no return date, oldest
        // first.
        var loans = await (from order in _db.Orders
            join line in _db.OrderLineItems on order.Id equals line.OrderId
            join node in _db.Nodes on line.NodeId equals node.Id
            where order.ApplicationId == applicationId && order.PartnerId == reader.Id && order.Type == "borrow" && line.ReturnDate == null
            orderby line.BorrowDate
            select new { node.Code, node.Name, line.BorrowDate, line.DueDate }).ToListAsync();
        // Zips the headers with the reader's row and skips the STT pair, giving one label-value
        // row per field; ReaderRow's index 0 is discarded along with it.
        var rows = ReaderHeaders.Zip(ReaderRow(reader, 0)).Skip(1).Select(p => new object?[] { p.First, p.Second }).ToList();
        // Each open loan adds a row whose third and fourth cells fall under the borrow date and
        // due date headers.
        rows.AddRange(loans.Select(l => new object?[] { "Đang mượn", $"{l.Code} - {l.Name}", l.BorrowDate, l.DueDate }));
        return ExcelHelper.WriteExcelTable("LÝ LỊCH BẠN ĐỌC " + reader.Name, new[] { "Thông tin", "Nội dung", "Ngày mượn", "Hạn trả" }, rows);
    }

    public async Task<ResponseObject<ReaderImportResult>> ImportRespartnerFromExcelAsync(Guid applicationId, IFormFile? file, RequestUser actor)
    {
        // ReadUpload rejects a missing or empty file before any row is checked.
        var checks = await CheckReaderRowsAsync(applicationId, await ExcelHelper.ReadUpload(file));
        // Only fault-free rows are added; the entities of faulty rows stay untracked, so they are
        // not saved.
        _db.ResPartners.AddRange(checks.Where(c => c.Fault == "").Select(c => c.Reader!));
        return await SaveAsync(checks);
    }

    public Task<MemoryStream> GetFileTemplate() =>
        ExcelHelper.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateReaderImport.xlsx");

    public async Task<MemoryStream> GetValidatedFile(Guid applicationId, IFormFile? file)
    {
        var bytes = await ExcelHelper.ReadUpload(file);
        // Runs the same checks as the import but saves nothing. The set of existing codes grows
        // inside the check, so a code repeated within the file is still reported.
        var checks = await CheckReaderRowsAsync(applicationId, bytes);
        // One result per checked row, in ReadRows order, which WriteResultColumn matches to the
        // same non-blank rows.
        return ExcelHelper.WriteResultColumn(new MemoryStream(bytes), checks.Select(c => c.Fault == "" ? "OK" : c.Fault).ToList());
    }

    public async Task<string> ExtractImagesAndUpdateRespartner(Guid applicationId, string zipFilePath, RequestUser actor)
    {
        // Photos go in a per-application folder under the configured ReaderPhotoFolder. Without
        // that setting, a relative default is used and resolved against the current directory.
        var folder = Path.Combine(Path.GetFullPath(_configuration["ReaderPhotoFolder"] ?? "uploads/reader-photos"), applicationId.ToString());
        Directory.CreateDirectory(folder);
        // Readers are loaded tracked so the avatar changes below are saved, and codes match file
        // names ignoring case.
        var readers = (await _db.ResPartners.Where(p => p.ApplicationId == applicationId && p.Type == Reader).ToListAsync())
            .ToLookup(p => p.Code, StringComparer.OrdinalIgnoreCase);
        var skipped = new List<string>();
        using (var archive = ZipFile.OpenRead(zipFilePath))
        {
            // Entries with an empty Name are folders.
            foreach (var entry in archive.Entries.Where(e => e.Name != ""))
            {
                var extension = Path.GetExtension(entry.Name).ToLowerInvariant();
                var matches = readers[Path.GetFileNameWithoutExtension(entry.Name)].ToList();
                // An entry is skipped when its extension is not a photo type or when no reader's
                // code equals its file name.
                if (!PhotoExtensions.Contains(extension) || matches.Count == 0)
                {
                    skipped.Add(entry.FullName);
                    continue;
                }
                // Saved under the first match's code plus the extension, so bd01.PNG for reader
                // BD01 becomes BD01.png and overwrites any earlier file of that name. Every reader
                // sharing that code gets the path.
                var path = Path.Combine(folder, matches[0].Code + extension);
                entry.ExtractToFile(path, true);
                matches.ForEach(r => r.AvatarPath = path);
            }
        }
        // The count is the number of entity rows that EF Core writes, not the number of photos
        // extracted.
        var saved = await _db.SaveChangesAsync();
        // The uploaded zip is deleted only after the save returns; an exception earlier leaves the
        // file in place.
        File.Delete(zipFilePath);
        return $"Đã cập nhật ảnh của {saved} bạn đọc, bỏ qua: {string.Join(", ", skipped)}";
    }

    /// <summary>
    /// Without a code, every reader is printed using an empty query model. With a code, only that
    /// reader is printed, and an unknown code throws.
    /// </summary>
    public async Task<MemoryStream> GetReaderCards(Guid applicationId, string? code, string option, string template) =>
        DrawCards(code == null ? await LoadAsync(applicationId, Reader, new ResPartnerQueryModel()) : new() { await FindReaderAsync(applicationId, code) }, option, template);

    public async Task<MemoryStream> GetManyReaderCards(Guid applicationId, ReaderCardQueryModel queryModel, string option, string template)
    {
        var query = new ResPartnerQueryModel { TextSearch = queryModel.TextSearch, ReaderTypeId = queryModel.ReaderTypeId, CardTypeId = queryModel.CardTypeId };
        var ids = queryModel.Ids;
        // A non-empty Ids list narrows the readers in the database; the text and category filters
        // still apply in memory.
        return DrawCards(await LoadAsync(applicationId, Reader, query, where: ids is { Count: > 0 } ? p => ids.Contains(p.Id) : null), option, template);
    }

    /// <summary>
    /// The renewal lists filter and sort by card expiry instead of creation date.
    /// </summary>
    public async Task<MemoryStream> GetFilterRenewalExcel(Guid applicationId, ResPartnerQueryModel queryModel) =>
        ExcelHelper.WriteExcelTable(RenewalTitle(queryModel), ReaderHeaders, ReaderRows(await LoadAsync(applicationId, Reader, queryModel, true)));

    public async Task<MemoryStream> GetFilterRenewalWord(Guid applicationId, ResPartnerQueryModel queryModel) =>
        ExcelHelper.WriteWordTable(RenewalTitle(queryModel), ReaderHeaders, ReaderRows(await LoadAsync(applicationId, Reader, queryModel, true)));

    public async Task<ResponseObject<ReaderImportResult>> ImportReaderCardFromExcelAsync(Guid applicationId, ReaderCardFileRequestModel model, RequestUser actor)
    {
        // Columns: reader code, card type, issue date, expiry date.
        var rows = ExcelHelper.ReadRows(new MemoryStream(await ExcelHelper.ReadUpload(model.File)));
        var readers = (await _db.ResPartners.Where(p => p.ApplicationId == applicationId && p.Type == Reader).ToListAsync())
            .ToLookup(p => p.Code, StringComparer.OrdinalIgnoreCase);
        var categories = await _db.BaseCategories.Where(c => c.ApplicationId == applicationId && c.GroupCode == CardTypeGroup).ToListAsync();
        var checks = new List<(ResPartnerEntity? Reader, string Fault, int Row)>();
        foreach (var (row, cells) in rows)
        {
            string Cell(int i) => i < cells.Length ? cells[i].Trim() : "";
            var faults = new List<string>();
            // The code lookup ignores case; if several readers share a code, the first one is
            // updated.
            var reader = readers[Cell(0)].FirstOrDefault();
            if (reader == null) faults.Add($"Không có bạn đọc mã '{Cell(0)}'");
            // The category and dates are checked even when the reader is missing, so one row can
            // list several faults.
            var cardType = Category(categories, CardTypeGroup, Cell(1), "Loại thẻ", faults);
            var issue = ParseDate(Cell(2), "Ngày cấp thẻ", faults);
            var expiry = ParseDate(Cell(3), "Ngày hết hạn thẻ", faults);
            if (faults.Count == 0)
            {
                // A blank cell returns null and keeps the reader's current value. Only a row with
                // no faults changes anything.
                reader!.CardTypeId = cardType ?? reader.CardTypeId;
                reader.CardIssueDate = issue ?? reader.CardIssueDate;
                reader.CardExpiryDate = expiry ?? reader.CardExpiryDate;
            }
            checks.Add((reader, string.Join("; ", faults), row));
        }
        return await SaveAsync(checks);
    }

    public async Task<MemoryStream> GetSupplierExcelAsync(Guid applicationId, ResPartnerQueryModel queryModel) =>
        ExcelHelper.WriteExcelTable("DANH SÁCH NHÀ CUNG CẤP", SupplierHeaders, SupplierRows(await LoadAsync(applicationId, Supplier, queryModel)));

    public async Task<MemoryStream> GetSupplierWordAsync(Guid applicationId, ResPartnerQueryModel queryModel) =>
        ExcelHelper.WriteWordTable("DANH SÁCH NHÀ CUNG CẤP", SupplierHeaders, SupplierRows(await LoadAsync(applicationId, Supplier, queryModel)));

    public async Task<ResponsePagination<ResPartnerViewModel>> GetManyReaderCardsByCodes(Guid applicationId, ResPartnerQueryModel queryModel, int? startCode, int? endCode)
    {
        // Keeps readers whose code ends in digits within the bounds: BD0042 gives 42, which passes
        // bounds 10 to 50. A code with no trailing digits gives null, which fails any bound that
        // is set.
        var rows = (await LoadAsync(applicationId, Reader, queryModel)).Where(r =>
        {
            var match = Regex.Match(r.Code, @"\d+$");
            long? number = match.Success && long.TryParse(match.Value, out var n) ? n : null;
            return (startCode == null || number >= startCode) && (endCode == null || number <= endCode);
        }).ToList();
        // A page number below 1 becomes 1, and a non-positive size becomes 20. Page 3 of size 20
        // skips 40 rows, and the total is the filtered count.
        var pageNumber = Math.Max(queryModel.PageNumber, 1);
        var pageSize = queryModel.PageSize > 0 ? queryModel.PageSize : 20;
        return new ResponsePagination<ResPartnerViewModel>(rows.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList(), pageNumber, pageSize, rows.Count);
    }

    /// <summary>The partners of one type that the query selects, with their category names; the renewal filter bounds the card expiry, the others the creation date.</summary>
    private async Task<List<ResPartnerViewModel>> LoadAsync(Guid applicationId, string type, ResPartnerQueryModel queryModel, bool byExpiry = false,
        Expression<Func<ResPartnerEntity, bool>>? where = null)
    {
        // Only the application, the type and the optional where run in the database; the remaining
        // filters run in memory on the loaded list.
        var query = _db.ResPartners.Where(p => p.ApplicationId == applicationId && p.Type == type);
        var partners = await (where == null ? query : query.Where(where)).ToListAsync();
        // The names of both reader-type and card-type categories go in one map, so each id finds
        // its own name.
        var names = await _db.BaseCategories.Where(c => c.ApplicationId == applicationId && (c.GroupCode == ReaderTypeGroup || c.GroupCode == CardTypeGroup))
            .ToDictionaryAsync(c => c.Id, c => c.Name);
        var text = queryModel.TextSearch?.Trim();
        return partners
            .Where(p => (string.IsNullOrEmpty(text) || p.Code.Contains(text, IgnoreCase) || p.Name.Contains(text, IgnoreCase)) &&
                        (queryModel.ReaderTypeId == null || p.ReaderTypeId == queryModel.ReaderTypeId) &&
                        (queryModel.CardTypeId == null || p.CardTypeId == queryModel.CardTypeId))
            .Select(p => (Partner: p, Date: byExpiry ? p.CardExpiryDate : p.CreatedOnDate))
            .Where(x => (!byExpiry || x.Date != null) && (queryModel.DateFrom == null || x.Date >= queryModel.DateFrom) &&
                        (queryModel.DateTo == null || x.Date?.Date <= queryModel.DateTo))
            .OrderBy(x => byExpiry ? x.Date : null).ThenBy(x => x.Partner.Code)
            .Select(x => new ResPartnerViewModel
            {
                Id = x.Partner.Id, Code = x.Partner.Code, Name = x.Partner.Name, Type = x.Partner.Type,
                ReaderTypeId = x.Partner.ReaderTypeId, ReaderTypeName = names.GetValueOrDefault(x.Partner.ReaderTypeId ?? Guid.Empty),
                CardTypeId = x.Partner.CardTypeId, CardTypeName = names.GetValueOrDefault(x.Partner.CardTypeId ?? Guid.Empty),
                CardIssueDate = x.Partner.CardIssueDate, CardExpiryDate = x.Partner.CardExpiryDate, BirthDate = x.Partner.BirthDate,
                Gender = x.Partner.Gender, Phone = x.Partner.Phone, Email = x.Partner.Email, Address = x.Partner.Address, AvatarPath = x.Partner.AvatarPath
            }).ToList();
    }

    private async Task<ResPartnerViewModel> FindReaderAsync(Guid applicationId, string code) =>
        (await LoadAsync(applicationId, Reader, new ResPartnerQueryModel(), where: p => p.Code == code)).FirstOrDefault()
        ?? throw new ArgumentException($"Không có bạn đọc mã '{code}'.");

    /// <summary>
    /// Row numbers start at 1.
    /// </summary>
    private static IEnumerable<object?[]> ReaderRows(List<ResPartnerViewModel> readers) => readers.Select((r, i) => ReaderRow(r, i + 1));

    private static object?[] ReaderRow(ResPartnerViewModel r, int index) => new object?[]
        { index, r.Code, r.Name, r.BirthDate, r.Gender, r.ReaderTypeName, r.CardTypeName, r.CardIssueDate, r.CardExpiryDate, r.Phone, r.Email, r.Address };

    private static IEnumerable<object?[]> SupplierRows(List<ResPartnerViewModel> suppliers) =>
        suppliers.Select((s, i) => new object?[] { i + 1, s.Code, s.Name, s.Phone, s.Email, s.Address });

    /// <summary>
    /// A one-sided range leaves the missing side blank, since FormatValue prints nothing for null.
    /// </summary>
    private static string RenewalTitle(ResPartnerQueryModel q) => "DANH SÁCH BẠN ĐỌC CẦN GIA HẠN THẺ" +
        (q.DateFrom == null && q.DateTo == null ? "" : $" ({ExcelHelper.FormatValue(q.DateFrom)} - {ExcelHelper.FormatValue(q.DateTo)})");

    /// <summary>Each row of the reader import as a new reader, or the row's faults (no code or name, a code already there, a bad date or category).</summary>
    private async Task<List<(ResPartnerEntity? Reader, string Fault, int Row)>> CheckReaderRowsAsync(Guid applicationId, byte[] upload)
    {
        // Existing reader codes, ignoring case. Accepted rows add their codes here, so a repeat
        // later in the file is reported.
        var codes = (await _db.ResPartners.Where(p => p.ApplicationId == applicationId && p.Type == Reader).Select(p => p.Code).ToListAsync())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var categories = await _db.BaseCategories.Where(c => c.ApplicationId == applicationId && (c.GroupCode == ReaderTypeGroup || c.GroupCode == CardTypeGroup)).ToListAsync();
        var checks = new List<(ResPartnerEntity? Reader, string Fault, int Row)>();
        // Columns: code, name, birth date, gender, reader type, card type, issue date, expiry
        // date, phone, email, address. A short row reads blanks for its missing cells.
        foreach (var (row, cells) in ExcelHelper.ReadRows(new MemoryStream(upload)))
        {
            string Cell(int i) => i < cells.Length ? cells[i].Trim() : "";
            string? Text(int i) => Cell(i) == "" ? null : Cell(i);
            var faults = new List<string>();
            // The entity is built for every row so that all faults are collected in one pass, but
            // the import adds only fault-free rows.
            var reader = new ResPartnerEntity
            {
                ApplicationId = applicationId, Type = Reader, Code = Cell(0), Name = Cell(1), BirthDate = ParseDate(Cell(2), "Ngày sinh", faults),
                Gender = Text(3), ReaderTypeId = Category(categories, ReaderTypeGroup, Cell(4), "Loại bạn đọc", faults),
                CardTypeId = Category(categories, CardTypeGroup, Cell(5), "Loại thẻ", faults), CardIssueDate = ParseDate(Cell(6), "Ngày cấp thẻ", faults),
                CardExpiryDate = ParseDate(Cell(7), "Ngày hết hạn thẻ", faults), Phone = Text(8), Email = Text(9), Address = Text(10)
            };
            // A missing code or name is listed first. The duplicate check runs only when there is
            // no other fault, so a faulty row does not reserve its code.
            if (reader.Code == "" || reader.Name == "") faults.Insert(0, "Thiếu mã hoặc họ tên bạn đọc");
            else if (faults.Count == 0 && !codes.Add(reader.Code)) faults.Add($"Mã bạn đọc '{reader.Code}' đã có");
            checks.Add((reader, string.Join("; ", faults), row));
        }
        return checks;
    }

    private async Task<ResponseObject<ReaderImportResult>> SaveAsync(List<(ResPartnerEntity? Reader, string Fault, int Row)> checks)
    {
        // Writes every tracked change in one call, so the new readers or updated cards of all
        // fault-free rows are saved together.
        await _db.SaveChangesAsync();
        // The counts are taken from the checks, not from the save result.
        var saved = checks.Count(c => c.Fault == "");
        var skipped = checks.Where(c => c.Fault != "").Select(c => $"Dòng {c.Row}: {c.Fault}").ToList();
        return new ResponseObject<ReaderImportResult>(new ReaderImportResult(saved, skipped), $"Đã lưu {saved} dòng, bỏ qua {skipped.Count} dòng.");
    }

    private static DateTime? ParseDate(string text, string label, List<string> faults)
    {
        if (text == "") return null;
        // Accepts yyyy-MM-dd, as ReadRows writes date cells, and day-first text with or without
        // leading zeros. Blank text returns null with no fault; any other text adds a fault and
        // returns null.
        if (DateTime.TryParseExact(text, new[] { "yyyy-MM-dd", "dd/MM/yyyy", "d/M/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return date;
        faults.Add($"{label} '{text}' không hợp lệ");
        return null;
    }

    /// <summary>The category of the group whose code or name the cell gives.</summary>
    private static Guid? Category(List<GALREVAN.BaseCategories.Entities.BaseCategoryEntity> categories, string group, string text, string label, List<string> faults)
    {
        if (text == "") return null;
        // Matches code or name within the group, ignoring case; the first match wins.
        var category = categories.FirstOrDefault(c => c.GroupCode == group && (string.Equals(c.Code, text, IgnoreCase) || string.Equals(c.Name, text, IgnoreCase)));
        if (category == null) faults.Add($"{label} '{text}' không có");
        return category?.Id;
    }

    /// <summary>
    /// DejaVu Sans with Unicode encoding, used for every piece of PDF text here.
    /// </summary>
    private static XFont Font(double size, bool bold = false) =>
        new("DejaVu Sans", size, bold ? XFontStyle.Bold : XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));

    // Decomposed, as PdfSharpCore's font subset drops the marks of letters such as "ễ" built from nested glyphs.
    private static string Fit(XGraphics g, string text, XFont font, double width)
    {
        text = text.Normalize(System.Text.NormalizationForm.FormD);
        while (text.Length > 0 && g.MeasureString(text, font).Width > width) text = text[..^1];
        return text;
    }

    private static MemoryStream Save(PdfDocument document)
    {
        var stream = new MemoryStream();
        // Leaves the stream open for the caller.
        document.Save(stream, false);
        return stream;
    }

    /// <summary>A landscape A4 table: title on the first page, headers on every page.</summary>
    private static MemoryStream WritePdfTable(string title, string[] headers, List<object?[]> rows, double[] widths)
    {
        var document = new PdfDocument();
        XGraphics? g = null;
        double y = 0;
        // Draws one 16-point row of bordered cells starting at x = 30, then moves y down; cells
        // beyond the widths are dropped.
        void DrawRow(IEnumerable<string> cells, XFont font)
        {
            var x = 30.0;
            foreach (var (text, width) in cells.Zip(widths))
            {
                g!.DrawRectangle(XPens.Black, x, y, width, 16);
                g.DrawString(Fit(g, text, font, width - 4), font, XBrushes.Black, new XRect(x + 2, y, width - 4, 16), XStringFormats.CenterLeft);
                x += width;
            }
            y += 16;
        }
        // Runs one step past the last row, so that with no rows a page with the title and headers
        // is still created.
        for (var i = 0; i <= rows.Count; i++)
        {
            // A new page starts on the first pass, or when y has passed 550 and rows remain.
            // Landscape A4 is 595 points high, and a row started at or above 550 ends by 566.
            if (g == null || y > 550 && i < rows.Count)
            {
                var page = document.AddPage();
                page.Size = PdfSharpCore.PageSize.A4;
                page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                g = XGraphics.FromPdfPage(page);
                y = 30;
                // Only the first page gets the title, which pushes its table 30 points lower.
                if (document.PageCount == 1)
                {
                    g.DrawString(title, Font(12, true), XBrushes.Black, new XRect(30, y, widths.Sum(), 20), XStringFormats.Center);
                    y += 30;
                }
                DrawRow(headers, Font(8, true));
            }
            if (i < rows.Count) DrawRow(rows[i].Select(ExcelHelper.FormatValue), Font(8));
        }
        return Save(document);
    }

    /// <summary>
    /// Reader cards in the layout that template names. Option "a4" lays the cards out on A4 sheets for printing;
    /// any other option gives each card a page of the card's own size.
    /// </summary>
    private static MemoryStream DrawCards(List<ResPartnerViewModel> readers, string option, string template)
    {
        // An unknown or null template name throws, listing the valid names.
        if (!CardTemplates.TryGetValue(template ?? "", out var size))
            throw new ArgumentException($"Không có mẫu thẻ '{template}'; các mẫu: {string.Join(", ", CardTemplates.Keys)}.");
        if (readers.Count == 0) throw new ArgumentException("Không có bạn đọc nào để in thẻ.");
        var sheet = string.Equals(option, "a4", IgnoreCase);
        // A4 is 595 × 842 points, and 555 and 802 leave 20-point margins. Horizontal cards fit 2
        // per row in 4 rows, 8 a page; vertical ones fit 3 by 3, 9 a page.
        var perRow = sheet ? (int)(555 / (size.Width + 10)) : 1;
        var perPage = sheet ? perRow * (int)(802 / (size.Height + 10)) : 1;
        var document = new PdfDocument();
        XGraphics? g = null;
        for (var i = 0; i < readers.Count; i++)
        {
            // Slot 0 starts a new page. On card-sized pages perPage is 1, so each card gets its
            // own page.
            var slot = i % perPage;
            if (slot == 0)
            {
                var page = document.AddPage();
                if (sheet) page.Size = PdfSharpCore.PageSize.A4;
                else
                {
                    page.Width = size.Width;
                    page.Height = size.Height;
                }
                g = XGraphics.FromPdfPage(page);
            }
            // Cards sit 10 points apart inside a 20-point margin: the second horizontal card in a
            // row starts at x = 272.6.
            var origin = sheet ? new XPoint(20 + slot % perRow * (size.Width + 10), 20 + slot / perRow * (size.Height + 10)) : new XPoint(0, 0);
            DrawCard(g!, readers[i], new XRect(origin, size));
        }
        return Save(document);
    }

    private static void DrawCard(XGraphics g, ResPartnerViewModel reader, XRect card)
    {
        // The orientation comes from the rectangle, so the same drawing serves both templates.
        var horizontal = card.Width > card.Height;
        g.DrawRectangle(XPens.Black, card);
        g.DrawString("THẺ BẠN ĐỌC", Font(10, true), XBrushes.DarkBlue, new XRect(card.X, card.Y + 6, card.Width, 14), XStringFormats.TopCenter);
        // A 60 × 80 photo box, left-aligned on horizontal cards and centred on vertical ones.
        var photo = new XRect(horizontal ? card.X + 8 : card.X + (card.Width - 60) / 2, card.Y + 26, 60, 80);
        // With no avatar path, or a path whose file is gone, an empty grey frame is drawn instead.
        if (reader.AvatarPath != null && File.Exists(reader.AvatarPath))
        {
            using var image = XImage.FromFile(reader.AvatarPath);
            g.DrawImage(image, photo);
        }
        else g.DrawRectangle(XPens.Gray, photo);
        // Text starts right of the photo on horizontal cards and below it on vertical ones. On a
        // vertical card it starts at 26 + 80 + 8 = 114 points from the card top, and five 14-point
        // lines end inside the 242.6-point height.
        var x = horizontal ? photo.Right + 8 : card.X + 8;
        var y = horizontal ? card.Y + 28 : photo.Bottom + 8;
        var font = Font(7.5);
        string[] lines =
        {
            "Họ tên: " + reader.Name, "Mã bạn đọc: " + reader.Code, "Loại bạn đọc: " + reader.ReaderTypeName,
            "Ngày cấp: " + ExcelHelper.FormatValue(reader.CardIssueDate), "Hết hạn: " + ExcelHelper.FormatValue(reader.CardExpiryDate)
        };
        foreach (var line in lines)
        {
            // Each line is cut to the width left before the card's right edge, less a 6-point
            // margin.
            g.DrawString(Fit(g, line, font, card.Right - x - 6), font, XBrushes.Black, new XRect(x, y, card.Right - x - 6, 12), XStringFormats.TopLeft);
            y += 14;
        }
    }
}
