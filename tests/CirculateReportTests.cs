/*
 * Exercises the circulation report routes against one shared set of loans: two readers, one
 * document, three copies lent in February in this application, a reservation without lines, and a
 * copy lent under another application. Each test posts a date range and reads the first sheet of
 * the returned workbook, or the first table of the Word answer. It then compares chosen columns
 * joined with '|'. Sheet turns a response into the rows below the two top rows and Cols picks the
 * columns, so the column indexes depend on each report's layout. The two tests use different end
 * dates to show that overdue and on-loan figures are judged at dateTo.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.ResContacts.Entities;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;

namespace SLibrary.Tests;

public class CirculateReportTests : IClassFixture<TestApp>
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor runs each time. The static
    /// flag, set under this lock, makes the seeding happen once per process, and every test then
    /// reads the same rows.
    /// </summary>
    private static readonly object Lock = new();
    private static bool _seeded;
    private readonly TestApp _app;

    public CirculateReportTests(TestApp app)
    {
        _app = app;
        lock (Lock)
        {
            if (_seeded) return;
            _seeded = true;
            Guid a = TestApp.AppId, reader1 = Guid.NewGuid(), reader2 = Guid.NewGuid(), doc = Guid.NewGuid(), order1 = Guid.NewGuid(), order2 = Guid.NewGuid();
            // Seeds a copy node under the document at once, so its Id is known, and returns an
            // unsaved line item whose borrow, due and return values are days of February. A null
            // returned day means the copy is still on loan.
            OrderLineItemEntity Line(Guid order, string copy, int borrow, int due, int? returned)
            {
                var node = new NodeEntity { ApplicationId = a, ParentId = doc, Type = "individual", Code = copy };
                app.Seed(node);
                return new OrderLineItemEntity { OrderId = order, NodeId = node.Id, BorrowDate = new(2026, 2, borrow), DueDate = new(2026, 2, due),
                    ReturnDate = returned == null ? null : new DateTime(2026, 2, returned.Value) };
            }
            // The order belongs to the other application, so its DK9 line must appear in no report
            // below.
            var otherOrder = new OrderEntity { ApplicationId = TestApp.OtherAppId, Code = "X", PartnerId = reader1, CreatedOnDate = new(2026, 2, 2) };
            app.Seed(new ResPartnerEntity { Id = reader1, ApplicationId = a, Code = "BD001", Name = "An" },
                new ResPartnerEntity { Id = reader2, ApplicationId = a, Code = "BD002", Name = "Bình" },
                new NodeEntity { Id = doc, ApplicationId = a, Type = "document", Name = "Lập trình C#" },
                new OrderEntity { Id = order1, ApplicationId = a, Code = "PM1", PartnerId = reader1, CreatedOnDate = new(2026, 2, 1) },
                new OrderEntity { Id = order2, ApplicationId = a, Code = "PM2", PartnerId = reader2, CreatedOnDate = new(2026, 2, 3) },
                new OrderEntity { ApplicationId = a, Code = "DC1", PartnerId = reader2, Type = "reservation", CreatedOnDate = new(2026, 2, 4) },
                otherOrder, Line(order1, "DK1", 1, 10, null), Line(order1, "DK2", 1, 10, 5), Line(order2, "DK3", 3, 20, 25),
                Line(otherOrder.Id, "DK9", 2, 3, null));
        }
    }

    [Fact]
    public async Task EachRouteWritesTheRowsOfTheSeededLoans()
    {
        var month = new { dateFrom = "2026-02-01", dateTo = "2026-02-28" };
        // Copy code, borrow date and due date for each line. DK9 from the other application is
        // absent.
        Assert.Equal(["DK1|01/02/2026|10/02/2026", "DK2|01/02/2026|10/02/2026", "DK3|03/02/2026|20/02/2026"],
            Cols(await Sheet("report-bring-book/export-file", month), 4, 5, 6));
        // At the 28th only DK1 is unreturned past its due day: due the 10th, so 28 − 10 = 18 days.
        // DK3 came back on the 25th, before that date, so it is no longer overdue.
        Assert.Equal(["BD001|DK1|18"], Cols(await Sheet("report-expired-book/export-file", month), 1, 4, 7));
        // Line count for each loan order: PM1 has two lines and PM2 one. The reservation DC1 is
        // not listed.
        Assert.Equal(["PM1|An|2", "PM2|Bình|1"], Cols(await Sheet("report-borrow-ticket/export-file", month), 1, 3, 5));
        Assert.Equal(["DK2|05/02/2026", "DK3|25/02/2026"], Cols(await Sheet("report-history-borrow/export-file", month), 4, 6));
        var borrowed = Cols(await Sheet("excel-borrow-ticket/export-file", month), 1, 3, 4, 7);
        // DK1's return-date column is missing or empty, and Cols pads it to an empty string.
        Assert.Equal(["BD001|Lập trình C#|DK1|", "BD001|Lập trình C#|DK2|05/02/2026", "BD002|Lập trình C#|DK3|25/02/2026"], borrowed);
        var word = await (await TestApp.Post(_app.Actor(), "v1.0/borrow-ticket/export-word", month)).Content.ReadAsStreamAsync();
        Assert.Equal(borrowed, Cols(new XWPFDocument(word).Tables[0].Rows.Skip(1).Select(r => r.GetTableCells().Select(c => c.GetText()).ToArray()).ToList(), 1, 3, 4, 7));
        // For each reader: lines, returned, still on loan at dateTo. BD002's DK3 came back on the
        // 25th, so its row is 1|1|0.
        Assert.Equal(["BD001|2|1|1", "BD002|1|1|0"], Cols(await Sheet("excel-borrow-ticket/statistic", month), 1, 3, 4, 5));
    }

    [Fact]
    public async Task OverdueAndOnLoanAreCountedAtTheQueryDate()
    {
        var early = new { dateFrom = "2026-02-01", dateTo = "2026-02-22" };
        // With dateTo on the 22nd, DK3 is still out two days past its due day 20, and DK1 is 22 −
        // 10 = 12 days over.
        Assert.Equal(["DK1|12", "DK3|2"], Cols(await Sheet("report-expired-book/export-file", early), 4, 7));
        Assert.Equal(["DK2"], Cols(await Sheet("report-history-borrow/export-file", early), 4));
        Assert.Equal(["BD001|2|1|1", "BD002|1|0|1"], Cols(await Sheet("excel-borrow-ticket/statistic", early), 1, 3, 4, 5));
        // The lowercase search still matches reader BD002, which leaves only DK3.
        Assert.Equal(["DK3"], Cols(await Sheet("report-expired-book/export-file", new { dateFrom = "2026-02-15", dateTo = "2026-02-22", textSearch = "bd002" }), 4));
    }

    private async Task<List<string[]>> Sheet(string route, object body)
    {
        var response = await TestApp.Post(_app.Actor(), "v1.0/" + route, body);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        var sheet = new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
        // Rows 0 and 1 hold the title and the header, and Range(2, LastRowNum − 1) yields indexes
        // 2 through LastRowNum. Only the cells present in a row are read, so a row can be shorter
        // than the column indexes asked for.
        return Enumerable.Range(2, sheet.LastRowNum - 1).Select(r => sheet.GetRow(r).Cells.Select(c => c.ToString() ?? "").ToArray()).ToList();
    }

    /// <summary>
    /// An index past the row's end contributes an empty string, so absent trailing cells still keep
    /// their place in the joined text.
    /// </summary>
    private static List<string> Cols(List<string[]> rows, params int[] columns) =>
        rows.Select(r => string.Join("|", columns.Select(c => c < r.Length ? r[c] : ""))).ToList();
}
