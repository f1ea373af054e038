/*
 * Tests the import of archive records from a spreadsheet into a record collection, and the card
 * sheet that lists a collection's records. Import builds a workbook in memory under a fixed header
 * row and posts it as a multipart form with the collection id. The tests then read the JSON of
 * saved records and skipped row numbers. SeedCollection gives each test its own collection and
 * archive-type category, so codes saved by one test do not clash with another's.
 */
using System.Net;
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using NPOI.XSSF.UserModel;

namespace SLibrary.Tests;

public class FileNetRecordImportTests : IClassFixture<TestApp>
{
    private readonly TestApp _app;

    public FileNetRecordImportTests(TestApp app)
    {
        _app = app;
    }

    [Fact]
    public async Task SheetImportsIntoCollectionAndReportsTheBadRow()
    {
        var (collection, type) = SeedCollection();
        var result = (await TestApp.Json(await Import(collection.Id,
            new[] { "HS01", "Hồ sơ nhân sự", type.Code, "2020-01-01", "2020-12-31", "45", "Bản gốc" },
            new[] { "" }, new[] { "HS02", "", type.Code }))).GetProperty("data");

        var saved = Assert.Single(result.GetProperty("records").EnumerateArray());
        Assert.Equal("HS01", saved.GetProperty("code").GetString());
        Assert.Equal(collection.Id, saved.GetProperty("parentId").GetGuid());
        Assert.Equal(type.Id, saved.GetProperty("archiveTypeId").GetGuid());
        // The sixth column lands in metadata under PageCount, kept as text.
        Assert.Equal("45", saved.GetProperty("metadata").GetProperty("PageCount").GetString());
        // Sheet rows are counted from 1, with the header as row 1. HS01 is row 2, the blank row 3
        // is passed over without a report, and HS02, which has no title, is reported as row 4.
        Assert.Equal(4, Assert.Single(result.GetProperty("skippedRows").EnumerateArray()).GetProperty("row").GetInt32());
    }

    [Fact]
    public async Task CardSheetShowsTheSelectedRecords()
    {
        var (collection, type) = SeedCollection();
        var record = new NodeEntity
        {
            ApplicationId = TestApp.AppId, ParentId = collection.Id, Type = "filenet-record", Code = "HS09", Name = "Sổ công văn",
            Metadata = new() { ["ArchiveTypeId"] = type.Id.ToString(), ["StartDate"] = "2021-03-01", ["Note"] = "Mất bìa" }
        };
        // This record has no parent, so it must not show on the collection's card.
        var other = new NodeEntity { ApplicationId = TestApp.AppId, Type = "filenet-record", Code = "HS10", Name = "Khác" };
        _app.Seed(record, other);

        var response = await TestApp.Post(_app.Actor(), "v1.0/node-import/file-phich-excel", new { recordCollectionId = collection.Id });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var sheet = new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
        // Skips the two top rows and any row without cells. Each line is label=value from the
        // first two cells, and a missing cell adds nothing.
        var lines = Enumerable.Range(2, sheet.LastRowNum - 1).Select(r => sheet.GetRow(r))
            .Where(r => r.LastCellNum > 0).Select(r => r.GetCell(0) + "=" + r.GetCell(1)).ToList();
        // The archive type shows as the category's name, and the absent end date gives an empty
        // value.
        Assert.Equal(new[] { "Mã hồ sơ=HS09", "Tiêu đề=Sổ công văn", "Loại lưu trữ=Hành chính", "Ngày bắt đầu=2021-03-01", "Ngày kết thúc=", "Ghi chú=Mất bìa" }, lines);
    }

    [Fact]
    public async Task RowRulesSkipBadRowsAndMissingFormPartsAreRefused()
    {
        var (collection, type) = SeedCollection();
        // Puts HS01 in the collection first, so a later row with that code counts as a duplicate.
        await TestApp.Json(await Import(collection.Id, new[] { "HS01", "Có sẵn", type.Code }));
        var result = (await TestApp.Json(await Import(collection.Id,
            new[] { "", "Không mã" },
            new[] { "HS01", "Trùng mã trong bộ sưu tập" },
            new[] { "HS03", "Loại lạ", "XYZ" },
            new[] { "HS04", "Không loại" },
            new[] { "hs04", "Trùng mã trong tệp" }))).GetProperty("data");

        Assert.Equal("HS04", Assert.Single(result.GetProperty("records").EnumerateArray()).GetProperty("code").GetString());
        // Row 2 lacks a code, row 3 repeats a code already saved, row 4 names an unknown type, and
        // row 6 repeats HS04 in lower case. Row 5 has no type and is still saved.
        Assert.Equal(new[] { 2, 3, 4, 6 }, result.GetProperty("skippedRows").EnumerateArray().Select(r => r.GetProperty("row").GetInt32()));
        // An unknown collection id refuses the whole upload with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Import(Guid.NewGuid(), new[] { "HS05", "Bộ sưu tập lạ" })).StatusCode);
        var noFile = new MultipartFormDataContent { { new StringContent(collection.Id.ToString()), "RecordCollectionId" } };
        Assert.Equal(HttpStatusCode.BadRequest, (await _app.Actor().PostAsync("v1.0/node-import/filenet-record-collection", noFile)).StatusCode);
    }

    private (NodeEntity Collection, BaseCategoryEntity Type) SeedCollection()
    {
        var collection = new NodeEntity { ApplicationId = TestApp.AppId, Type = "record-collection", Name = "Phông A" };
        // A random four-character suffix keeps the type code distinct each time a test seeds one
        // into the shared fixture.
        var type = new BaseCategoryEntity { ApplicationId = TestApp.AppId, GroupCode = "filenet-archive-type", Code = "HC" + Guid.NewGuid().ToString("N")[..4], Name = "Hành chính" };
        _app.Seed(collection, type);
        return (collection, type);
    }

    private Task<HttpResponseMessage> Import(Guid? collectionId, params string[][] rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet();
        // The header row goes first, so the first data row becomes sheet row 2.
        var all = rows.Prepend(new[] { "Mã", "Tiêu đề", "Loại", "Từ ngày", "Đến ngày", "Số trang", "Ghi chú" }).ToList();
        for (var r = 0; r < all.Count; r++)
        {
            var row = sheet.CreateRow(r);
            for (var c = 0; c < all[r].Length; c++) row.CreateCell(c).SetCellValue(all[r][c]);
        }
        var stream = new MemoryStream();
        // The true argument leaves the stream open, so ToArray can still read it after the write.
        workbook.Write(stream, true);
        var form = new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "File", "hs.xlsx" } };
        // With no collection id, the form goes out without a RecordCollectionId part.
        if (collectionId != null) form.Add(new StringContent(collectionId.ToString()!), "RecordCollectionId");
        return _app.Actor().PostAsync("v1.0/node-import/filenet-record-collection", form);
    }
}
