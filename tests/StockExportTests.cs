/*
 * Seeds warehouse vouchers and checks the Excel files exported for receipt lists, issue lists, a
 * single issue voucher and its handover minutes. Voucher saves a voucher dated the 8th of a 2026
 * month together with its lines in one Seed call, then returns it so tests can address it by id.
 * Sheet fails the test with the response body when the request was not successful. Otherwise it
 * turns every row of the first sheet into cell texts formatted by DataFormatter. The second test
 * uses its own application id, so only its own receipt can appear.
 */
using System.Net;
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.ResContacts.Entities;
using GALREVAN.SWarehouse.Entities;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SLibrary.Tests;

public class StockExportTests : IClassFixture<TestApp>
{
    private readonly TestApp _app;

    public StockExportTests(TestApp app)
    {
        _app = app;
    }

    private StockMoveEntity Voucher(Guid appId, string code, string type, int month, Guid? partner, Guid? warehouse, params (Guid Node, decimal Qty, decimal Price)[] lines)
    {
        var move = new StockMoveEntity { ApplicationId = appId, Code = code, VoucherType = type, Date = new DateTime(2026, month, 8), PartnerId = partner, WarehouseId = warehouse };
        // The lines and the voucher go to the database in a single Seed call, and therefore a
        // single SaveChanges.
        _app.Seed(lines.Select(l => (object)new StockMoveLineEntity { StockMoveId = move.Id, NodeId = l.Node, Quantity = l.Qty, Price = l.Price }).Append(move).ToArray());
        return move;
    }

    private static async Task<List<string[]>> Sheet(HttpResponseMessage response)
    {
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        var sheet = new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
        // Rows are read from 0 through LastRowNum, so the title and header rows come back too.
        return Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow)
            .Select(row => row.Cells.Select(c => new DataFormatter().FormatCellValue(c)).ToArray()).ToList();
    }

    [Fact]
    public async Task EachFileHoldsTheSelectedVouchersWithLinesAndTotals()
    {
        var supplier = new ResPartnerEntity { ApplicationId = TestApp.AppId, Name = "Nhà sách A", Type = "supplier" };
        var warehouse = new BaseCategoryEntity { ApplicationId = TestApp.AppId, GroupCode = "warehouse", Name = "Kho chính" };
        var book1 = new NodeEntity { ApplicationId = TestApp.AppId, Type = "document", Name = "Lập trình C#" };
        var book2 = new NodeEntity { ApplicationId = TestApp.AppId, Type = "document", Name = "Cơ sở dữ liệu" };
        _app.Seed(supplier, warehouse, book1, book2);
        // NK001's lines are 5 × 80000 = 400000 and 2 × 50000 = 100000, giving quantity 7 and
        // amount 500000 for the total row.
        Voucher(TestApp.AppId, "NK001", "stock-import", 1, supplier.Id, warehouse.Id, (book1.Id, 5, 80000), (book2.Id, 2, 50000));
        Voucher(TestApp.AppId, "NK002", "stock-import", 2, null, null, (book2.Id, 1, 50000));
        var export = Voucher(TestApp.AppId, "XK001", "stock-export", 1, null, warehouse.Id, (book1.Id, 1, 80000));
        // NK009 is seeded under OtherAppId, so it must not appear in any list fetched with the
        // default client.
        Voucher(TestApp.OtherAppId, "NK009", "stock-import", 1, null, null, (book1.Id, 9, 1));
        var client = _app.Actor();

        // The January range keeps NK001 and drops NK002, which is dated 8 February.
        var imports = await Sheet(await TestApp.Post(client, "v1.0/stock-import/export-file", new { dateFrom = "2026-01-01", dateTo = "2026-01-31" }));
        Assert.Equal("Danh sách phiếu nhập kho", imports[0][0]);
        // The first line row of a voucher carries the voucher columns as well. The next assertion
        // compares NK001's second line only from column 5 on.
        Assert.Equal(new[] { "1", "NK001", "08/01/2026", "Nhà sách A", "Kho chính", "Cơ sở dữ liệu", "2", "50000", "100000" }, imports[2]);
        Assert.Equal(new[] { "Lập trình C#", "5", "80000", "400000" }, imports[3][5..]);
        // Empty cells are filtered out before comparing, leaving the label, quantity 7 and amount
        // 500000. The title, header, two line rows and this row make five rows in all.
        Assert.Equal(new[] { "Tổng cộng", "7", "500000" }, imports[4].Where(c => c != ""));
        Assert.Equal(5, imports.Count);

        var detail = await Sheet(await client.PostAsync($"v1.0/stock-export/{export.Id}/export-file", null));
        Assert.Equal(4, detail.Count);
        // XK001 was seeded without a partner, so column 3 is empty.
        Assert.Equal(new[] { "1", "XK001", "08/01/2026", "", "Kho chính", "Lập trình C#", "1", "80000", "80000" }, detail[2]);

        var minutes = await Sheet(await client.PostAsync($"v1.0/book-export-minutes/{export.Id}/export-file", null));
        Assert.StartsWith("Biên bản xuất sách số XK001", minutes[0][0]);
        Assert.Equal("Lập trình C#", minutes[2][5]);
        // The last row ends with the X-User-Name value that TestApp.Actor puts on the client.
        Assert.Equal(new[] { "", "Người lập biên bản", "tester" }, minutes[^1]);

        var receipts = await Sheet(await TestApp.Post(client, "v1.0/import-stock/export-file", new { }));
        // With an empty filter there is one row per line, so NK001 appears twice, followed by
        // NK002 and the total. XK001 is an issue, and NK009 belongs to the other application.
        Assert.Equal(new[] { "NK001", "NK001", "NK002", "Tổng cộng" }, receipts.Skip(2).Select(r => r[1]));
        // voucherType = stock-import in the body does not switch this route to receipts; only
        // XK001 is listed.
        var issues = await Sheet(await TestApp.Post(client, "v1.0/export-stock/export-file", new { voucherType = "stock-import" }));
        Assert.Equal("Danh sách phiếu xuất kho", issues[0][0]);
        Assert.Equal(new[] { "XK001", "Tổng cộng" }, issues.Skip(2).Select(r => r[1]));
    }

    [Fact]
    public async Task ReceiptsAndUnknownIdsAreNoStockExport()
    {
        var appId = Guid.NewGuid();
        var receipt = Voucher(appId, "NK100", "stock-import", 3, null, null, (Guid.NewGuid(), 1, 1000));
        var client = _app.Actor(appId);
        // Both routes answer 400 for the id of a receipt and for an id that matches no voucher.
        foreach (var route in new[] { "stock-export", "book-export-minutes" })
        foreach (var id in new[] { receipt.Id, Guid.NewGuid() })
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"v1.0/{route}/{id}/export-file", null)).StatusCode);
        var issues = await Sheet(await TestApp.Post(client, "v1.0/export-stock/export-file", new { voucherType = "stock-import" }));
        // With no issue vouchers under this application, only the total row follows the two top
        // rows.
        Assert.Equal(new[] { "Tổng cộng" }, issues.Skip(2).Select(r => r[1]));
    }
}
