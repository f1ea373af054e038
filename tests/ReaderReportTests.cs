/*
 * Seeds one set of readers, loans and payments into the shared test host and checks the rows that
 * each reader report writes to its Excel export. The constructor seeds behind a static flag,
 * because xUnit builds a new instance for every test while the class fixture keeps one host and
 * one database. Rows posts an optional filter body, opens the first sheet and joins the chosen
 * columns of each row from index 2 onward.
 */
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.ResContacts.Entities;
using NPOI.XSSF.UserModel;

namespace SLibrary.Tests;

public class ReaderReportTests : IClassFixture<TestApp>
{
    /// <summary>
    /// Static so the flag outlives the per-test instances. Without it, the second test would seed a
    /// second copy of every reader, loan and payment.
    /// </summary>
    private static bool _seeded;
    private readonly TestApp _app;

    public ReaderReportTests(TestApp app)
    {
        _app = app;
        if (_seeded) return;
        _seeded = true;
        var a = TestApp.AppId;
        var type = new BaseCategoryEntity { ApplicationId = a, Name = "Sinh viên" };
        // BD002 has no reader type, which is why it shows up under a blank type column. BD003 has
        // a type but never borrows anything.
        ResPartnerEntity r1 = new() { ApplicationId = a, Code = "BD001", ReaderTypeId = type.Id }, r2 = new() { ApplicationId = a, Code = "BD002" };
        var rows = new List<object> { type, r1, r2, new ResPartnerEntity { ApplicationId = a, Code = "BD003", ReaderTypeId = type.Id, CardIssueDate = new(2026, 1, 9) } };
        void Loan(ResPartnerEntity r, string code, int month, DateTime? back = null)
        {
            OrderEntity order = new() { ApplicationId = a, PartnerId = r.Id }; NodeEntity copy = new() { ApplicationId = a, Type = "individual", Code = code };
            rows.AddRange(order, copy, new OrderLineItemEntity { OrderId = order.Id, NodeId = copy.Id, BorrowDate = new(2026, month, 1), ReturnDate = back });
        }
        void Pay(ResPartnerEntity r, string kind, int amount, int month, string? why = null) => rows.Add(new OrderPaymentEntity
            { ApplicationId = a, PartnerId = r.Id, Type = kind, Amount = amount, Reason = why, CreatedOnDate = new(2026, month, 6, 16, 0, 0) });
        // DK2 is returned on 5 February, so only DK1 and DK3 stay open. BD001 ends with two loans
        // and BD002 with one.
        Loan(r1, "DK1", 2); Loan(r1, "DK2", 2, new(2026, 2, 5)); Loan(r2, "DK3", 3);
        Pay(r1, "fine", 5000, 2, "Trễ"); Pay(r2, "fine", 3000, 3, "Mất"); Pay(r1, "deposit", 100000, 2);
        app.Seed(rows.ToArray());
    }

    [Fact]
    public async Task EachReportWritesTheSeededRows()
    {
        Assert.Equal(["BD001|DK1|01/02/2026", "BD002|DK3|01/03/2026"], await Rows("reader-borrow", null, 1, 4, 5));
        Assert.Equal(["BD001|Trễ|5000", "BD002|Mất|3000", "Tổng cộng||8000"], await Rows("reader-violation", null, 1, 4, 5));
        // BD001's deposit of 100000 plus its fine of 5000 gives 105000. BD002 has no deposit, so
        // its row is 0 plus 3000.
        Assert.Equal(["BD001|100000|5000|105000", "BD002|0|3000|3000"], await Rows("deposit-fine", null, 1, 3, 4, 5));
        Assert.Equal(["Sinh viên|1"], await Rows("quantity-user", null, 2, 3));
        Assert.Equal(["|1|3"], await Rows("document-usage", null, 2, 3, 4));
        Assert.Equal(["Sinh viên|1|2|1", "|1|1|0"], await Rows("information-served", null, 2, 3, 4, 5));
        Assert.Equal(["1|BD001|2", "2|BD002|1"], await Rows("most-borrow", null, 0, 1, 3));
        Assert.Equal(["BD003|Sinh viên|09/01/2026"], await Rows("not-circulate", null, 1, 3, 5));
    }

    [Fact]
    public async Task OwnReportsFilterPeriodAndNotReturned()
    {
        Assert.Equal(["BD001|DK1"], await Rows("reader-borrow", new { dateTo = "2026-02-28" }, 1, 4));
        // BD002's fine is created on 6 March at 16:00 and still falls inside dateTo 2026-03-06, so
        // the end date covers the whole day. BD001's February fine drops out, and the total falls
        // to 3000.
        Assert.Equal(["BD002|3000", "Tổng cộng|3000"], await Rows("reader-violation", new { dateFrom = "2026-03-01", dateTo = "2026-03-06" }, 1, 5));
    }

    private async Task<List<string>> Rows(string report, object? body, params int[] columns)
    {
        var file = await TestApp.Post(_app.Actor(), $"v1.0/report-{report}/export-file", body ?? new { });
        var sheet = new XSSFWorkbook(await file.Content.ReadAsStreamAsync()).GetSheetAt(0);
        // Range(2, LastRowNum - 1) yields rows 2 through LastRowNum. A cell that GetCell does not
        // find joins as an empty piece between the separators.
        return Enumerable.Range(2, sheet.LastRowNum - 1).Select(r => string.Join("|", columns.Select(c => sheet.GetRow(r).GetCell(c)))).ToList();
    }
}
