/*
 * Tests the cataloging workflow over HTTP: a filled template is validated and imported, and
 * documents and their copies are exported as Excel and Word files. Rows reads each exported file
 * back into strings, with the cells of a row joined by "|", so that whole rows can be compared.
 * Both tests share one TestApp through the class fixture. The second test seeds its rows under a
 * second application id and signs in with it, keeping them apart from the rows the first test
 * adds.
 */
using System.Net;
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;

namespace SLibrary.Tests;

public class CatalogingTests : IClassFixture<TestApp>
{
    private readonly TestApp _app;

    public CatalogingTests(TestApp app)
    {
        _app = app;
    }

    /// <summary>
    /// Picks the format by the file name in Content-Disposition. A .docx gives the rows of its
    /// first table after the header row; anything else gives the rows of the first sheet from index
    /// first through LastRowNum (first 2 and LastRowNum 3 give rows 2 and 3). Exports start their
    /// data at row 2, while the validation result is read from row 1. A failed response stops the
    /// test, with its body as the message.
    /// </summary>
    private static async Task<List<string>> Rows(HttpResponseMessage response, int first = 2)
    {
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        var stream = new MemoryStream(await response.Content.ReadAsByteArrayAsync());
        if (response.Content.Headers.ContentDisposition!.FileName!.EndsWith(".docx"))
            return new XWPFDocument(stream).Tables[0].Rows.Skip(1).Select(r => string.Join("|", r.GetTableCells().Select(c => c.GetText()))).ToList();
        var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
        return Enumerable.Range(first, sheet.LastRowNum - first + 1).Select(i => string.Join("|", sheet.GetRow(i).Cells)).ToList();
    }

    private static MultipartFormDataContent Upload(byte[] bytes) => new() { { new ByteArrayContent(bytes), "File", "in.xlsx" } };

    /// <summary>
    /// Prefixes the route, so "excel/export-file" posts to v1.0/cataloging-excel/export-file, then
    /// reads the returned file.
    /// </summary>
    private static async Task<List<string>> Post(HttpClient client, string route, object body) =>
        await Rows(await TestApp.Post(client, $"v1.0/cataloging-{route}", body));

    [Fact]
    public async Task TemplateSheetIsValidatedImportedAndExported()
    {
        // The archive type that the template rows name by code; exports show its Name instead.
        var sach = new BaseCategoryEntity { ApplicationId = TestApp.AppId, GroupCode = "filenet-archive-type", Code = "SACH", Name = "Sách" };
        _app.Seed(sach);
        var client = _app.Actor();
        var workbook = new XSSFWorkbook(await client.GetStreamAsync("v1.0/nodes/cataloging/template-file"));
        // Cells split by "|" land in the template columns: the title at index 0, the year at 3,
        // the type code at 4 and the comma-separated copy codes at 8. The first row is valid, with
        // its type code in lower case. The second lacks a title, the third names an unknown type,
        // and the fourth repeats copy DK2 from the first row.
        string[] lines = { "C#|Trần B||2024|sach||||DK1, DK2", "||||SACH||||DK3", "X||||BAO||||DK4", "Y||||||||DK2" };
        for (var r = 0; r < lines.Length; r++)
        {
            var line = workbook.GetSheetAt(0).CreateRow(r + 1);
            foreach (var (value, c) in lines[r].Split('|').Select((v, c) => (v, c))) line.CreateCell(c).SetCellValue(value);
        }
        var sheet = new MemoryStream();
        workbook.Write(sheet);

        // Validation returns the sheet with a verdict in the last cell of each row, read from row
        // 1; "sach" matching SACH shows the type code is compared without regard to case.
        var checkedRows = await Rows(await client.PostAsync("v1.0/nodes/cataloging/validate-file", Upload(sheet.ToArray())), 1);
        Assert.Equal(["OK", "Thiếu nhan đề", "Không có loại tài liệu mã BAO", "Số ĐKCB DK2 đã có"], checkedRows.Select(r => r.Split('|')[^1]));
        // Import saves only the valid row, so data is 1.
        var saved = await TestApp.Json(await client.PostAsync("v1.0/nodes/cataloging/import-file", Upload(sheet.ToArray())));
        Assert.Equal(1, saved.GetProperty("data").GetInt32());

        // Expected export row: an ordinal, then the fields, with the type shown by its Name and
        // the copies joined by ", "; the report and the Excel export both return this saved row.
        var row = "1|C#|Trần B||2024|Sách|||||DK1, DK2";
        Assert.Equal([row], await Rows(await client.GetAsync($"v1.0/cataloging-report/export-file?objectType=document&archiveTypeId={sach.Id}")));
        Assert.Equal([row], await Post(client, "excel/export-file", new { }));
        // The copy export gives one row per copy, each with its document's title.
        Assert.Equal(["1|DK1|C#||", "2|DK2|C#||"], await Post(client, "individual/export-file", new { }));
        // An import request without a file is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("v1.0/nodes/cataloging/import-file", new MultipartFormDataContent())).StatusCode);
    }

    [Fact]
    public async Task SeededDocumentsAreExportedByTheirFilters()
    {
        var app = TestApp.OtherAppId;
        var type = new BaseCategoryEntity { ApplicationId = app, GroupCode = "filenet-archive-type", Name = "Báo" };
        var store = new BaseCategoryEntity { ApplicationId = app, GroupCode = "warehouse", Name = "Kho 1" };
        // Builds a node created on the 5th of the given month of 2025, with Code equal to Name and
        // metadata taken from "key=value" strings. A value that itself holds '=' would keep only
        // the part before that '='.
        NodeEntity Node(string kind, string name, NodeEntity? parent, int month, params string[] meta) => new()
        {
            ApplicationId = app, Type = kind, Name = name, Code = name, ParentId = parent?.Id, CreatedOnDate = new DateTime(2025, month, 5),
            Metadata = meta.Select(m => m.Split('=')).ToDictionary(m => m[0], m => m[1])
        };
        var doc1 = Node("document", "D1", null, 1, $"ArchiveTypeId={type.Id}", "Author=An");
        var doc2 = Node("document", "D2", null, 3);
        // Two documents: D1 with copies A1 and A2 plus the article Bài 1, and D2 with copy B1; A1
        // refers to the warehouse category by its id.
        _app.Seed(type, store, doc1, doc2, Node("individual", "A1", doc1, 1, "Status=lost", $"WarehouseId={store.Id}"), Node("individual", "A2", doc1, 1),
            Node("individual", "B1", doc2, 1, "Status=damaged"), Node("article", "Bài 1", doc1, 1, "Author=Lê", "PublishYear=2025"));
        var client = _app.Actor(app);

        // Filtering by archive type keeps D1 only; its author comes from metadata and its type
        // name from the category, and the article is not among its copies.
        Assert.Equal(["1|D1|An|||Báo|||||A1, A2"], await Post(client, "excel/export-file", new { archiveTypeId = type.Id }));
        // Page 2 of size 1 yields the second document, D2, with its ordinal starting again at 1.
        Assert.Equal(["1|D2|||||||||B1"], await Post(client, "docx/export-file", new { pageNumber = 2, pageSize = 1 }));
        // Only D2, created on 5 March, falls between 1 February and 1 April.
        Assert.Equal(["1|D2|||||||||B1"], await Rows(await client.GetAsync("v1.0/cataloging-report/export-file?objectType=document&dateFrom=2025-02-01&dateTo=2025-04-01")));
        // The excerpt line joins the article's author and name with its document's name and the
        // article's year.
        Assert.Equal(["1|Lê. Bài 1 // D1. - 2025."], await Post(client, "excerpt-docx/export-file", new { }));
        // The detail export lists field and value rows, then one row per copy with its warehouse
        // name, looked up from WarehouseId, and its status.
        Assert.Equal(["Mã|D1", "Nhan đề|D1", "Loại tài liệu|Báo", "Tác giả|An", "Số ĐKCB|A1|Kho 1|lost", "Số ĐKCB|A2||"],
            await Rows(await client.GetAsync($"v1.0/cataloging-detail/{doc1.Id}/export-file")));
        Assert.Equal(["1|A1|D1|Kho 1|lost", "2|A2|D1||"], await Post(client, "individual/export-file", new { parentId = doc1.Id }));
        // Without a filter the Word copy list holds A1 and B1, which both have a status, and not
        // A2, which has none.
        Assert.Equal(["1|A1|D1|Kho 1|lost", "2|B1|D2||damaged"], await Post(client, "individual/export-word", new { }));
        // An id that names a category rather than a document gets 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"v1.0/cataloging-detail/{store.Id}/export-file")).StatusCode);
    }
}
