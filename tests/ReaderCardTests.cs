/*
 * Tests the reader-card routes: list exports to PDF, Excel and Word, the template-based reader and
 * card imports, the zipped photo job, card PDFs and the code-range filter. Most tests use a fresh
 * application id so their readers stand alone, while the photo test uses the shared one. B asserts
 * success and returns the bytes, and Xlsx, Docx and Pdf turn those bytes into rows, the first
 * table or the page text. Sheet fills the downloaded template with ';'-separated lines for the
 * import routes. The whole class sits in a collection that runs without parallel tests.
 */
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.OrderService.Entities;
using SixLabors.ImageSharp;
using GALREVAN.ResContacts.Entities;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace SLibrary.Tests;

// Hangfire's storage is process-wide: the photo job must run alone.
[CollectionDefinition("ReaderCards", DisableParallelization = true)]
public class ReaderCardCollection { }

[Collection("ReaderCards")]
public class ReaderCardTests : IClassFixture<TestApp>
{
    private const string U = "v1.0/res-partner/reader-card/";
    private readonly TestApp _app;
    public ReaderCardTests(TestApp app) => _app = app;

    private static ResPartnerEntity R(Guid app, string code, DateTime? exp = null) => new() { ApplicationId = app, Code = code, Name = code, CardExpiryDate = exp };
    private static BaseCategoryEntity Vip(Guid app) => new() { ApplicationId = app, GroupCode = "card-type", Code = "VIP", Name = "Thẻ VIP" };
    /// <summary>
    /// Sends an empty JSON object when no body is given.
    /// </summary>
    private static Task<HttpResponseMessage> P(HttpClient c, string route, object? body = null) => TestApp.Post(c, U + route, body ?? new { });
    private static Task<HttpResponseMessage> Up(HttpClient c, string route, byte[] file) =>
        c.PostAsync(U + route, new MultipartFormDataContent { { new ByteArrayContent(file), "file", "f" } });

    /// <summary>
    /// Fails the test, with the response body as the message, when the status is not a success.
    /// </summary>
    private static async Task<byte[]> B(Task<HttpResponseMessage> call)
    {
        var r = await call;
        Assert.True(r.IsSuccessStatusCode, await r.Content.ReadAsStringAsync());
        return await r.Content.ReadAsByteArrayAsync();
    }

    private static async Task<List<string[]>> Xlsx(Task<HttpResponseMessage> call)
    {
        var s = new XSSFWorkbook(new MemoryStream(await B(call))).GetSheetAt(0);
        // Unlike the other files' helpers, this keeps every row from 0, header included, and reads
        // each cell as text.
        return Enumerable.Range(0, s.LastRowNum + 1).Select(i => s.GetRow(i).Cells.Select(c => c.ToString()!).ToArray()).ToList();
    }

    private static async Task<XWPFTable> Docx(Task<HttpResponseMessage> call) => new XWPFDocument(new MemoryStream(await B(call))).Tables[0];

    // ASCII text of a PDF (DejaVu Sans glyph = code - 29).
    private static async Task<(string Text, PdfDocument Doc)> Pdf(Task<HttpResponseMessage> call)
    {
        var doc = PdfReader.Open(new MemoryStream(await B(call)), PdfDocumentOpenMode.Import);
        var content = string.Concat(doc.Pages.Cast<PdfPage>().SelectMany(p => Enumerable.Range(0, p.Contents.Elements.Count)
            .Select(i => System.Text.Encoding.Latin1.GetString(p.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue))));
        // Takes each <hex> string and reads it in four-digit groups, one glyph each. Text drawn in
        // any other form is not seen.
        return (string.Concat(Regex.Matches(content, "<([0-9A-F]+)>").SelectMany(m => m.Groups[1].Value.Chunk(4))
            .Select(h => (char)(Convert.ToInt32(new string(h), 16) + 29))), doc);
    }

    private static async Task<byte[]> Sheet(HttpClient c, params string[] lines)
    {
        // Starts from the template the service hands out, so the top rows match what import
        // expects. Each line is appended below the last row, one cell per ';' part.
        var book = new XSSFWorkbook(new MemoryStream(await B(c.PostAsync(U + "template-file", null))));
        var sheet = book.GetSheetAt(0);
        foreach (var line in lines)
        {
            var row = sheet.CreateRow(sheet.LastRowNum + 1);
            foreach (var (v, i) in line.Split(';').Select((v, i) => (v, i))) row.CreateCell(i).SetCellValue(v);
        }
        var s = new MemoryStream();
        book.Write(s);
        return s.ToArray();
    }

    [Fact]
    public async Task ReaderListsRecordRenewalAndSupplierFiles()
    {
        // A fresh application id keeps these rows apart from the other tests.
        var app = Guid.NewGuid();
        var r1 = R(app, "BD001", new DateTime(2026, 6, 10));
        var order = new OrderEntity { ApplicationId = app, PartnerId = r1.Id };
        var copy = new NodeEntity { ApplicationId = app, Type = "individual", Code = "DKCB01", Name = "Sách A" };
        // BD009 shares BD001's expiry date but belongs to another application, so it must not
        // appear.
        _app.Seed(r1, R(app, "BD002", new DateTime(2027, 1, 1)), R(Guid.NewGuid(), "BD009", r1.CardExpiryDate), order, copy,
            new ResPartnerEntity { ApplicationId = app, Code = "NCC01", Name = "Nhà sách", Type = "supplier" },
            new OrderLineItemEntity { OrderId = order.Id, NodeId = copy.Id, BorrowDate = new DateTime(2026, 2, 1) });
        var c = _app.Actor(app);

        var pdf = (await Pdf(P(c, "export-file-pdf", new { textSearch = "BD002" }))).Text;
        Assert.True(pdf.Contains("BD002") && !pdf.Contains("BD001"));
        // The unreturned loan is listed as copy code and name.
        Assert.Contains(await Xlsx(c.PostAsync(U + "export-user-info?code=BD001", null)), r => r[0] == "Đang mượn" && r[1] == "DKCB01 - Sách A");
        // Only BD001 expires in June. The two top rows are skipped.
        Assert.Equal("BD001", Assert.Single((await Xlsx(P(c, "filter-renewal", new { dateFrom = "2026-06-01", dateTo = "2026-06-30" }))).Skip(2))[1]);
        Assert.Equal(3, (await Docx(P(c, "filter-renewal-word"))).Rows.Count);
        Assert.Equal("NCC01", Assert.Single((await Xlsx(P(c, "export-file-excel-supplier"))).Skip(2))[1]);
        Assert.Equal("Nhà sách", (await Docx(P(c, "export-file-word-supplier"))).Rows[1].GetCell(2).GetText());
    }

    [Fact]
    public async Task ReaderSheetFromTemplateIsValidatedAndImportedSkippingBadRows()
    {
        var app = Guid.NewGuid();
        _app.Seed(R(app, "BD001"), Vip(app));
        var c = _app.Actor(app);
        // Each row after the first breaks one rule: no code, no name, a code already saved, a code
        // repeated in the file, month 13, or the unknown value XX.
        var sheet = await Sheet(c, "BD010;An;2001-03-15;Nam;;VIP;01/01/2026;31/12/2026", ";Không mã", "BD011;", "BD001;Trùng",
            "BD010;Trùng trong tệp", "BD012;Ngày sai;2001-13-01", "BD013;Loại sai;;;XX");
        // The last column of each returned row holds that row's verdict, and only OK passes.
        var result = (await Xlsx(Up(c, "validate-file", sheet))).Skip(1).Select(r => r[^1]).ToList();
        Assert.Equal(new[] { true, false, false, false, false, false, false }, result.Select(r => r == "OK"));
        var import = (await TestApp.Json(await Up(c, "import-file", sheet))).GetProperty("data");
        Assert.Equal((1, 6), (import.GetProperty("savedCount").GetInt32(), import.GetProperty("skippedRows").GetArrayLength()));
        var saved = (await Xlsx(P(c, "export-file"))).Skip(2).ToList();
        Assert.Equal(new[] { "BD001", "BD010" }, saved.Select(r => r[1]));
        // The birth date, given as yyyy-MM-dd, and the expiry, given as dd/MM/yyyy, both come back
        // as dd/MM/yyyy. The card type comes back by name.
        Assert.Equal(new[] { "15/03/2001", "Thẻ VIP", "31/12/2026" }, new[] { saved[1][3], saved[1][6], saved[1][8] });
    }

    [Fact]
    public async Task CardSheetUpdatesTheReadersCards()
    {
        var app = Guid.NewGuid();
        _app.Seed(R(app, "BD001"), Vip(app));
        var c = _app.Actor(app);
        // BD404 matches no reader and is skipped.
        var import = await TestApp.Json(await Up(c, "import-file-reader-card", await Sheet(c, "BD001;VIP;2026-01-01;2027-01-31", "BD404;VIP")));
        Assert.Equal("Đã lưu 1 dòng, bỏ qua 1 dòng.", import.GetProperty("message").GetString());
        var reader = (await TestApp.Json(await P(c, "filter"))).GetProperty("data")[0];
        Assert.Equal("Thẻ VIP", reader.GetProperty("cardTypeName").GetString());
        Assert.Equal("2027-01-31T00:00:00", reader.GetProperty("cardExpiryDate").GetString());
    }

    [Fact]
    public async Task PhotoZipJobSetsTheAvatarShownOnTheCard()
    {
        // This reader is seeded in the shared application, not a fresh one.
        _app.Seed(R(TestApp.AppId, "BD001"));
        var c = _app.Actor();
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var entry = archive.CreateEntry("BD001.png").Open())
            new Image<SixLabors.ImageSharp.PixelFormats.Rgb24>(4, 4).SaveAsPng(entry);
        await TestApp.Json(await Up(c, "import-file-zip", zip.ToArray()));
        string? path = null;
        // The job runs in the background, so the avatar path is polled up to 50 times, 200 ms
        // apart: about 10 seconds in all.
        for (var i = 0; i < 50 && path == null; i++, await Task.Delay(200))
            path = (await TestApp.Json(await P(c, "filter"))).GetProperty("data")[0].GetProperty("avatarPath").GetString();
        Assert.True(File.Exists(path));
        var doc = (await Pdf(c.GetAsync(U + "reader-card?code=BD001&option=card&template=horizontal"))).Doc;
        // The avatar is the page's only image object.
        Assert.Single(doc.Pages[0].Resources.Elements.GetDictionary("/XObject")!.Elements);
    }

    [Fact]
    public async Task CardPdfsGiveOneCardOrOneForEachSelectedReader()
    {
        var app = Guid.NewGuid();
        var (r1, r3) = (R(app, "BD001"), R(app, "BD003"));
        _app.Seed(r1, R(app, "BD002"), r3);
        var c = _app.Actor(app);
        var one = await Pdf(c.GetAsync(U + "reader-card?code=BD002&option=card&template=vertical"));
        // The vertical template gives a single portrait page.
        Assert.True(one.Text.Contains("BD002") && one.Doc.PageCount == 1 && one.Doc.Pages[0].Width < one.Doc.Pages[0].Height);
        var body = new { ids = new[] { r1.Id, r3.Id } };
        var many = await Pdf(P(c, "many-reader-cards?option=card&template=horizontal", body));
        // Only the chosen ids are printed, one page per card.
        Assert.True(many.Text.Contains("BD001") && many.Text.Contains("BD003") && !many.Text.Contains("BD002") && many.Doc.PageCount == 2);
        // The a4 option fits both cards on one page.
        Assert.Equal(1, (await Pdf(P(c, "many-reader-cards?option=a4&template=horizontal", body))).Doc.PageCount);
    }

    [Fact]
    public async Task CodeRangeFilterAndUnknownCodeOrTemplate()
    {
        var app = Guid.NewGuid();
        _app.Seed(R(app, "BD001"), R(app, "BD005"), R(app, "BD012"), R(app, "BD020"), R(app, "KHAC"));
        var c = _app.Actor(app);
        // startCode 2 and endCode 12 keep BD005 and BD012. totalCount counts all matches, while
        // page 2 of size one holds BD012.
        var page = await TestApp.Json(await P(c, "filter?startCode=2&endCode=12", new { pageSize = 1, pageNumber = 2 }));
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal("BD012", page.GetProperty("data")[0].GetProperty("code").GetString());
        // An unknown code, for user info or for a card, gives 400, and so does an unknown
        // template.
        foreach (var call in new[] { c.PostAsync(U + "export-user-info?code=NOPE", null), c.GetAsync(U + "reader-card?code=NOPE&option=a&template=vertical"),
                     c.GetAsync(U + "reader-card?code=BD001&option=a&template=round") })
            Assert.Equal(HttpStatusCode.BadRequest, (await call).StatusCode);
    }
}
