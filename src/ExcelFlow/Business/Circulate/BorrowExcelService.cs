/*
 * Builds circulation exports from loans loaded through CirculateLoans: a list of copies borrowed
 * in a period in Excel or Word, and a per-reader count of loans, returns and copies on loan. The
 * headers come from a template's first row while the row values are built here, so a template's
 * column order has to match the rows built here.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate;

/// <summary>
/// The borrowed-copies list (xlsx, docx) and the per-reader statistic. The columns come from the header row of an xlsx
/// template: templateFolder and templateName name it, empty for the shipped one in ExcelFlowConstants.FolderPath.
/// </summary>
public interface IBorrowExcelService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, string templateFolder, string templateName, OrderLineItemQueryModel queryModel);
    Task<MemoryStream> GetFileWord(Guid applicationId, string templateFolder, string templateName, OrderLineItemQueryModel queryModel);
    Task<MemoryStream> GetFileExcelStatistic(Guid applicationId, string templateFolder, string templateName, OrderLineItemQueryModel queryModel);
}

public class BorrowExcelService : IBorrowExcelService
{
    private const string BorrowedTitle = "Danh sách sách mượn";
    private const string BorrowedTemplate = "TemplateBorrowedBooks.xlsx";
    private readonly PlatformDbContext _db;

    public BorrowExcelService(PlatformDbContext db)
    {
        _db = db;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, string templateFolder, string templateName, OrderLineItemQueryModel queryModel) =>
        ExcelHelper.WriteExcelTable(BorrowedTitle, await Headers(templateFolder, templateName, BorrowedTemplate),
            await BorrowedRows(applicationId, queryModel));

    public async Task<MemoryStream> GetFileWord(Guid applicationId, string templateFolder, string templateName, OrderLineItemQueryModel queryModel) =>
        ExcelHelper.WriteWordTable(BorrowedTitle, await Headers(templateFolder, templateName, BorrowedTemplate),
            await BorrowedRows(applicationId, queryModel));

    /// <summary>Per reader: loans and returns in the period, and copies still on loan at its end (now when open).</summary>
    public async Task<MemoryStream> GetFileExcelStatistic(Guid applicationId, string templateFolder, string templateName, OrderLineItemQueryModel queryModel)
    {
        // A DateTo at any time of day becomes the last tick of that day; with no DateTo the count
        // is taken at the current time.
        var at = queryModel.DateTo?.Date.AddDays(1).AddTicks(-1) ?? DateTime.Now;
        // Loans are grouped by the order's partner and the reader is taken from the first loan of
        // each group. Readers with all three counts at zero are dropped, and the rows are numbered
        // after sorting by reader code.
        var rows = (await CirculateLoans.Load(_db, applicationId, null, queryModel.PartnerId, queryModel.TextSearch))
            .GroupBy(l => l.Order.PartnerId)
            .Select(g => (Reader: g.First().Reader,
                Borrowed: g.Count(l => CirculateLoans.InPeriod(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo)),
                Returned: g.Count(l => CirculateLoans.InPeriod(l.Line.ReturnDate, queryModel.DateFrom, queryModel.DateTo)),
                OnLoan: g.Count(l => l.OnLoanAt(at))))
            .Where(r => r.Borrowed + r.Returned + r.OnLoan > 0)
            .OrderBy(r => r.Reader?.Code)
            .Select((r, i) => new object?[] { i + 1, r.Reader?.Code, r.Reader?.Name, r.Borrowed, r.Returned, r.OnLoan });
        return ExcelHelper.WriteExcelTable("Theo dõi bạn đọc mượn trả",
            await Headers(templateFolder, templateName, "TemplateReaderTracking.xlsx"), rows);
    }

    /// <summary>The copies borrowed in the period, with due and return dates.</summary>
    private async Task<IEnumerable<IEnumerable<object?>>> BorrowedRows(Guid applicationId, OrderLineItemQueryModel queryModel) =>
        (await CirculateLoans.Load(_db, applicationId, null, queryModel.PartnerId, queryModel.TextSearch))
        .Where(l => CirculateLoans.InPeriod(l.Line.BorrowDate, queryModel.DateFrom, queryModel.DateTo))
        .Select((l, i) => l.Row(i, l.Line.BorrowDate, l.Line.DueDate, l.Line.ReturnDate)).ToList();

    private static async Task<IList<string>> Headers(string templateFolder, string templateName, string defaultTemplate)
    {
        // An empty folder or name falls back to the shipped folder and the given default template,
        // and the template stream is disposed once its header row is read.
        using var template = await ExcelHelper.GetFileTemplate(
            string.IsNullOrEmpty(templateFolder) ? ExcelFlowConstants.FolderPath : templateFolder,
            string.IsNullOrEmpty(templateName) ? defaultTemplate : templateName);
        // The cells of the first row read become the column headers.
        return ExcelHelper.ReadRows(template, 0)[0].Cells;
    }
}
