/*
 * Checks the document reports and the archive-type category import against rows seeded directly or
 * imported from a workbook built in the test. Rows posts to a report route and returns every row
 * of the first sheet with its cells joined by '|'. Import writes pipe-separated lines as
 * three-column rows, uploads them, and returns the saved count and the skipped-row count. Both
 * tests share one fixture host, so the import test runs under a fresh application id.
 */
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.ResContacts.Entities;
using GALREVAN.SWarehouse.Entities;
using NPOI.XSSF.UserModel;

namespace SLibrary.Tests;

public class ReportDocumentTests(TestApp app) : IClassFixture<TestApp>
{
    private static async Task<List<string>> Rows(HttpClient client, string path, object? body = null)
    {
        var response = await TestApp.Post(client, "v1.0/" + path, body ?? new { });
        // Only the cells that exist in a row are joined, so a cell that was never created leaves
        // no slot in the string.
        return new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0).Select(r => string.Join("|", r.Cells)).ToList();
    }

    private const string Url = "v1.0/category-management/import-file?type=filenet-archive-type";

    private static async Task<string> Import(HttpClient client, params string[] lines)
    {
        var sheet = new XSSFWorkbook().CreateSheet();
        // Cell i goes to row i / 3 + 1, column i % 3. For two lines, i = 0..5 fills rows 1 and 2
        // and leaves row 0 empty.
        for (var i = 0; i < lines.Length * 3; i++)
            (sheet.GetRow(i / 3 + 1) ?? sheet.CreateRow(i / 3 + 1)).CreateCell(i % 3).SetCellValue(lines[i / 3].Split('|')[i % 3]);
        var stream = new MemoryStream();
        sheet.Workbook.Write(stream);
        var data = (await TestApp.Json(await client.PostAsync(Url, new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "File", "f" } }))).GetProperty("data");
        return $"{data.GetProperty("savedCount")} {data.GetProperty("skippedRows").GetArrayLength()}";
    }

    [Fact]
    public async Task ReportsWriteTheSeededRows()
    {
        var a = TestApp.AppId;
        var sach = new BaseCategoryEntity { ApplicationId = a, GroupCode = "filenet-archive-type", Code = "SACH", Name = "Sách" };
        var doc = new NodeEntity { ApplicationId = a, Type = "document", Name = "Toán", Metadata = { ["ArchiveTypeId"] = sach.Id.ToString(), ["Publisher"] = "NXB" } };
        var reader = new ResPartnerEntity { ApplicationId = a };
        var order = new OrderEntity { ApplicationId = a, PartnerId = reader.Id };
        var copy = new NodeEntity { ApplicationId = a, Type = "individual", ParentId = doc.Id };
        app.Seed(sach, doc, copy, reader, order);
        // The loans are borrowed on 5, 6 and 7 February, with due dates in 2025, 2026 and 2035.
        // Only the second loan (i == 1) is returned, on 9 February.
        app.Seed(new[] { 2025, 2026, 2035 }.Select((due, i) => new OrderLineItemEntity
            { OrderId = order.Id, NodeId = copy.Id, BorrowDate = new(2026, 2, i + 5), DueDate = new(due, 3, 1), ReturnDate = i == 1 ? new(2026, 2, 9) : null }).ToArray());
        foreach (var move in new[] { "stock-export", "stock-import" }.Select(t => new StockMoveEntity { ApplicationId = a, VoucherType = t }))
            app.Seed(move, new StockMoveLineEntity { StockMoveId = move.Id, NodeId = doc.Id, Quantity = 12 });
        var client = app.Actor();
        // Index 2 is the first row after the sheet's two top rows.
        foreach (var (route, row) in new[] { ("category", "1|SACH|Sách|1"), ("author", "1|NXB||Toán||"), ("export", "1||Toán|12"), ("most-borrowed", "1||Toán||NXB||Sách|1|3") })
            Assert.Equal(row, (await Rows(client, $"report-document-{route}/export-file"))[2]);
        var loans = await Rows(client, "report-document-borrow-status/export-file", new { dateFrom = "2026-02-06" });
        // dateFrom 6 February drops the loan borrowed on the 5th. That leaves the returned loan
        // and then the open one, read from the last column.
        Assert.Equal("Đã trả Đang mượn", string.Join(" ", loans.Skip(2).Select(r => r.Split('|')[^1])));
    }

    [Fact]
    public async Task CategoriesAreImportedAndListed()
    {
        // A new application id keeps the SACH category seeded by the other test out of this test's
        // listings.
        var client = app.Actor(Guid.NewGuid());
        Assert.Equal("Mã danh mục|Tên danh mục|Thứ tự", (await Rows(client, "category-management/export-template-file"))[0]);
        Assert.Equal("2 0", await Import(client, "BAO|Báo|2", "SACH|Sách|1"));
        // Url[5..] drops the leading "v1.0/" that Rows adds back. The listing comes back as SACH
        // (order 1) before BAO (order 2), even though BAO was imported first.
        Assert.Equal(new[] { "SACH|Sách|1", "BAO|Báo|2" }, (await Rows(client, Url[5..].Replace("import", "export")))[2..]);
        var types = await TestApp.Json(await client.GetAsync("v1.0/archive-type"));
        Assert.Equal("SACH BAO", string.Join(" ", types.GetProperty("data").EnumerateArray().Select(t => t.GetProperty("code"))));
        // Two lines are offered: one with a blank code, and one whose code differs from the
        // existing SACH only in letter case. Both are skipped and nothing is saved.
        Assert.Equal("0 2", await Import(client, "||1", "sach|x|2"));
        // A form without the File part is answered with status 400.
        Assert.Equal(400, (int)(await client.PostAsync(Url, new MultipartFormDataContent())).StatusCode);
    }
}
