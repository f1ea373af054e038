/*
 * Seeds a small library inside one test and then posts to each report route, comparing chosen
 * columns. The library has two documents, two copies, two loans, and a plan holding two contracts
 * and an article. Get hides the answer's format. A JSON answer is read from its data array, a
 * workbook from its first sheet below the two top rows, and a failure becomes its status name.
 * Every route is therefore checked as a list of space-joined strings.
 */
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.ResContacts.Entities;
using NPOI.XSSF.UserModel;

namespace SLibrary.Tests;

public class LibraryReportTests(TestApp app) : IClassFixture<TestApp>
{
    [Fact]
    public async Task RoutesGiveTheSeededRows()
    {
        var (a, sv, kho, bao, plan) = (TestApp.AppId, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        // Builds a node whose Code and Name are both c. The k and v arguments add one metadata
        // entry holding the Guid as text.
        NodeEntity N(string t, string c, Guid? p = null, string k = "", Guid? v = null) =>
            new() { ApplicationId = a, Type = t, Code = c, Name = c, ParentId = p, Metadata = { [k] = $"{v}" } };
        // Reader and order take the copy's id.
        object[] Loan(Guid? t, NodeEntity c, int m) => [new ResPartnerEntity { Id = c.Id, ApplicationId = a, Code = "BD" + m, ReaderTypeId = t },
            new OrderEntity { Id = c.Id, ApplicationId = a, PartnerId = c.Id }, new OrderLineItemEntity { OrderId = c.Id, NodeId = c.Id, BorrowDate = new(2026, m, 1, 9, 0, 0) }];
        // Only the second document carries an archive type, and only the first copy carries a
        // warehouse.
        var (d1, d2) = (N("document", "Sách"), N("document", "Báo", null, "ArchiveTypeId", bao));
        var (c1, c2) = (N("individual", "DK1", d1.Id, "WarehouseId", kho), N("individual", "DK2", d2.Id));
        app.Seed([d1, d2, c1, c2, .. Loan(sv, c1, 2), .. Loan(null, c2, 3), new BaseCategoryEntity { Id = sv, ApplicationId = a, Name = "SV" },
            new NodeEntity { Id = plan, ApplicationId = a, Type = "plan" }, N("contract", "HD2", plan), N("contract", "HD1", plan), N("article", "BV", plan)]);
        const string contracts = "report/danh-sach-hop-dong-trong-mot-ke-hoach-";
        // Page 2 with a page size of 1 yields exactly the BD2 loan.
        Assert.Equal(["SV BD2 DK1"], await Get("report/bao-cao-so-muon-theo-kieu-ban-doc", new { pageNumber = 2, pageSize = 1 }, 0, 1, 4));
        Assert.Equal(["DK1 Sách"], await Get("report/so-theo-doi-ca-biet", new { warehouseId = kho }, 0, 1));
        Assert.Equal(["Báo 1 DK2"], await Get("report/so-theo-doi-bao-tap-chi", new { archiveTypeId = bao }, 1, 4, 5));
        // Contracts come back ordered by code although HD2 was seeded first, and the article under
        // the same plan is left out.
        Assert.Equal(["HD1", "HD2"], await Get(contracts + "excel", new { parentId = plan }, 1));
        Assert.Equal(["Báo", "Sách"], await Get("report/bao-cao-luot-muon-tai-lieu", new { }, 2));
        // The loan at 9:00 on the dateTo day is still counted, so dateTo covers the whole day.
        Assert.Equal(["SV BD2 DK1"], await Get("tracking-log-reader-types/export-file", new { readerTypeId = sv, dateTo = "2026-02-01" }, 1, 2, 5));
        // Both copies come out although pageSize is 1, so this export is not paged.
        Assert.Equal(["DK1 Sách", "DK2 Báo"], await Get("tracking-log-individual/export-file", new { pageSize = 1 }, 1, 2));
        Assert.Equal(["Báo DK2"], await Get("tracking-log-magazine/export-file", new { archiveTypeId = bao }, 2, 6));
        // A parentId that is not a plan is refused with 400, and so is a magazine log sent without
        // archiveTypeId.
        Assert.Equal(["BadRequest"], await Get(contracts + "word", new { parentId = bao }));
        Assert.Equal(["BadRequest"], await Get("tracking-log-magazine/export-file", new { }));
    }

    private async Task<List<string>> Get(string route, object body, params int[] cols)
    {
        var response = await TestApp.Post(app.Actor(), "v1.0/" + route, body);
        // A failing call yields its status name as the only row.
        if (!response.IsSuccessStatusCode) return [$"{response.StatusCode}"];
        if (response.Content.Headers.ContentType?.MediaType == "application/json")
            return [.. (await TestApp.Json(response)).GetProperty("data").EnumerateArray().Select(r => string.Join(" ", cols.Select(c => r.EnumerateObject().ElementAt(c).Value)))];
        // Excel answers skip their two top rows.
        return [.. new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0).Skip(2).Select(r => string.Join(" ", cols.Select(c => r.GetCell(c))))];
    }
}
