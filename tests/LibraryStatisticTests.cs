/*
 * Seeds one library once per process, then checks the figures of each statistic route against it.
 * The library holds readers of two types, documents of two archive types, copies in two
 * warehouses, loans, payments, and a matching set of rows under another application. Dates sit on
 * the edges of March and April, so the tests show that date bounds take whole days. Cols posts a
 * body to a statistic route and flattens the data array: fields are joined by spaces and rows by
 * "; ".
 */
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.ResContacts.Entities;

namespace SLibrary.Tests;

public class LibraryStatisticTests : IClassFixture<TestApp>
{
    /// <summary>
    /// Fixed for the whole process, so tests can filter by the Báo archive type seeded in the
    /// constructor.
    /// </summary>
    private static readonly Guid Bao = Guid.NewGuid();
    private static readonly object March = new { dateFrom = "2025-03-01", dateTo = "2025-03-31" };
    private static bool _seeded;
    private readonly TestApp _app;

    public LibraryStatisticTests(TestApp app)
    {
        _app = app;
        // xUnit runs the constructor for every test, and this static flag makes the seeding happen
        // once.
        if (_seeded) return;
        _seeded = true;
        var rows = new List<object>();
        // Collects every row so that all of them are seeded in one call at the end.
        T Add<T>(T row) { rows.Add(row); return row; }
        DateTime D(string s) => DateTime.Parse(s);
        BaseCategoryEntity Cat(Guid app, string group, string name) => Add(new BaseCategoryEntity { ApplicationId = app, GroupCode = group, Code = name, Name = name });
        ResPartnerEntity Reader(BaseCategoryEntity type, string code, string issued) => Add(new ResPartnerEntity
            { ApplicationId = type.ApplicationId, Code = code, Name = code, ReaderTypeId = type.Id, CardIssueDate = D(issued) });
        // With no parent, the node is a document tied to an archive type; under a document, it is
        // a copy tied to a warehouse.
        NodeEntity Node(NodeEntity? doc, string code, BaseCategoryEntity cat, string created = "2025-01-01") => Add(new NodeEntity
        {
            ApplicationId = cat.ApplicationId, ParentId = doc?.Id, Type = doc == null ? "document" : "individual", Code = code, Name = code,
            CreatedOnDate = D(created), Metadata = { [doc == null ? "ArchiveTypeId" : "WarehouseId"] = cat.Id.ToString() }
        });
        void Loan(ResPartnerEntity reader, NodeEntity copy, string borrow, string? back = null)
        {
            var order = Add(new OrderEntity { ApplicationId = reader.ApplicationId, PartnerId = reader.Id });
            Add(new OrderLineItemEntity { OrderId = order.Id, NodeId = copy.Id, BorrowDate = D(borrow), ReturnDate = back == null ? null : D(back) });
        }
        void Pay(ResPartnerEntity reader, string type, decimal amount) => Add(new OrderPaymentEntity { ApplicationId = reader.ApplicationId, PartnerId = reader.Id, Type = type, Amount = amount });
        var a = TestApp.AppId;
        var (sv, gv, sach, bao, khoA, khoB) = (Cat(a, "reader-type", "Sinh viên"), Cat(a, "reader-type", "Giảng viên"), Cat(a, "filenet-archive-type", "Sách"),
            Cat(a, "filenet-archive-type", "Báo"), Cat(a, "warehouse", "Kho A"), Cat(a, "warehouse", "Kho B"));
        bao.Id = Bao;
        // Card issue times sit on the edges of March: BD2 late on the 31st, BD3 on the first of
        // April.
        var (r1, r2, _) = (Reader(sv, "BD1", "2025-03-01"), Reader(gv, "BD2", "2025-03-31 20:00"), Reader(sv, "BD3", "2025-04-01"));
        var (d1, d2, _) = (Node(null, "TL1", sach, "2025-03-01"), Node(null, "TL2", bao, "2025-03-31 23:00"), Node(null, "TL3", sach, "2025-05-01"));
        var (c1, c2, c3) = (Node(d1, "DK1", khoA), Node(d1, "DK2", khoB), Node(d2, "DK3", khoA));
        Loan(r1, c1, "2025-03-01", "2025-03-10");
        // This loan stays open from late on March 31. DK3's loan on the first of April is also
        // open.
        Loan(r1, c2, "2025-03-31 18:00");
        Loan(r2, c3, "2025-04-01");
        Pay(r1, "deposit", 100000);
        Pay(r2, "fine", 20000);
        // These rows belong to the other application, and only its own actor should see them.
        var x = Cat(TestApp.OtherAppId, "warehouse", "OTHER");
        var (xr, xd) = (Reader(x, "OTHER", "2025-03-05"), Node(null, "OTHER", x, "2025-03-05"));
        Loan(xr, Node(xd, "OTHER", x), "2025-03-05");
        Pay(xr, "fine", 1);
        _app.Seed(rows.ToArray());
    }

    private async Task<string> Cols(string route, object? body, string fields, Guid? appId = null)
    {
        var data = (await TestApp.Json(await TestApp.Post(_app.Actor(appId), "v1.0/statistic/" + route, body ?? new { }))).GetProperty("data");
        return string.Join("; ", data.EnumerateArray().Select(r => string.Join(" ", fields.Split(' ').Select(f => r.GetProperty(f)))));
    }

    [Fact]
    public async Task ReportsGiveTheFiguresOfTheSeededLibrary()
    {
        Assert.Equal("DK2 BD1; DK3 BD2", await Cols("thong-ke-tong-so-dkcb-dang-cho-muon", null, "registrationNumber readerCode"));
        // TL1 has two copies and two loans, and TL2 one of each. TL3 has neither and is absent.
        Assert.Equal("TL1 2 2; TL2 1 1", await Cols("thong-ke-danh-sach-tai-lieu-luu-thong-nhieu-nhat", null, "documentCode loanCount copyCount"));
        Assert.Equal("BD1 100000.0 0 100000.0; BD2 0 20000.0 20000.0", await Cols("thong-ke-tien-coc-phat", null, "readerCode depositAmount fineAmount totalAmount"));
        // BD3 has no loans at all.
        Assert.Equal("BD3", await Cols("thong-ke-ban-doc-khong-luu-thong", null, "readerCode"));
        // TL3 is created after dateTo, which leaves one Sách document. Both its loans, the later
        // at 18:00 on the 31st, fall within the day bound.
        Assert.Equal("Sách 1 2", await Cols("thong-ke-su-dung-tai-lieu", new { dateTo = "2025-03-31" }, "name documentCount loanCount"));
        Assert.Equal("Kho A 2; Kho B 1", await Cols("dkcb-theo-kho", null, "name quantity"));
        Assert.Equal("Báo 1; Sách 2", await Cols("dkcb-danh-muc-so", null, "name quantity"));
        // By the first of April, TL2 counts but TL3 does not yet exist.
        Assert.Equal("Báo 1 1; Sách 1 2", await Cols("thong-ke-tai-lieu", new { dateTo = "2025-04-01" }, "name documentCount copyCount"));
        Assert.Equal("2025 3 2; 2025 4 1", await Cols("thong-ke-ghi-muon", null, "year month loanCount"));
        // Only BD1 borrows in March: two loans, with DK1 returned on the 10th.
        Assert.Equal("Sinh viên 1 2 1", await Cols("thong-ke-tinh-hinh-phuc-vu", March, "name readerCount loanCount returnCount"));
    }

    [Fact]
    public async Task PeriodBoundsAreInclusiveDaysAndEachApplicationSeesItsOwnRows()
    {
        Assert.Equal("TL1 2", await Cols("thong-ke-sach-muon-va-doc-nhieu-nhat", March, "documentCode loanCount"));
        Assert.Equal("", await Cols("thong-ke-sach-muon-va-doc-nhieu-nhat", new { dateTo = "2025-03-31", archiveTypeId = Bao }, "documentCode"));
        // TL2, created at 23:00 on the 31st, still falls in March because the end bound takes the
        // whole day.
        Assert.Equal("TL1 2; TL2 1", await Cols("thong-ke-so-giao-nhan-ho-so-tai-lieu", March, "code quantity"));
        // BD2's card, issued at 20:00 on the 31st, counts. BD3's, issued in April, does not.
        Assert.Equal("Giảng viên 1; Sinh viên 1", await Cols("thong-ke-so-luong-doc-gia-cap-the", March, "name quantity"));
        // From April on, TL1's two March loans no longer count and TL3 never had one. TL2,
        // borrowed on the first of April, drops out.
        Assert.Equal("TL1; TL3", await Cols("tai-lieu-khong-luu-thong", new { dateFrom = "2025-04-01" }, "documentCode"));
        // The lowercase tl matches the uppercase codes.
        Assert.Equal("TL2", await Cols("luot-muon-tai-lieu", new { dateFrom = "2025-04-01", textSearch = "tl" }, "documentCode"));
        // The other application's actor sees only its own copy.
        Assert.Equal("OTHER", await Cols("thong-ke-tong-so-dkcb-dang-cho-muon", null, "registrationNumber", TestApp.OtherAppId));
    }
}
