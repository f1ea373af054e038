/*
 * Drives the supplier-order document import and the reservation-rate statistic over HTTP, through
 * one TestApp that xUnit builds once per class (IClassFixture) and shares with every test here.
 * FillTemplate downloads the import template, writes the given rows under its header row and
 * returns the workbook bytes. Upload posts those bytes as the multipart part "File", and Read
 * returns the "data" array of parsed rows. Each parsed row carries its fields, an amount and an
 * error that is null when the row is valid.
 */
using System.Net;
using System.Text.Json;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.OrderService.Entities;
using NPOI.XSSF.UserModel;

namespace SLibrary.Tests;

public class AdditionalManagementTests : IClassFixture<TestApp>
{
    private readonly TestApp _app;

    public AdditionalManagementTests(TestApp app)
    {
        _app = app;
    }

    [Fact]
    public async Task TemplateDownloadsAndAFilledCopyReadsBackWithAmounts()
    {
        // Quantity 3 and unit price 85000.5 in the last two columns give amount 3 × 85000.5 =
        // 255001.5; the year, written as a numeric cell, reads back as the integer 2024.
        var rows = await Read(await FillTemplate(new object[] { "Lập trình C#", "Trần B", "NXB Trẻ", 2024, "9786041", 3, 85000.5 }));
        var row = Assert.Single(rows.EnumerateArray());
        Assert.Equal("Lập trình C#", row.GetProperty("title").GetString());
        Assert.Equal(2024, row.GetProperty("publishYear").GetInt32());
        Assert.Equal(255001.5m, row.GetProperty("amount").GetDecimal());
        Assert.Equal(JsonValueKind.Null, row.GetProperty("error").ValueKind);
    }

    [Fact]
    public async Task BadRowsCarryTheirFaultAndAnEmptyUploadIsRefused()
    {
        // Row one lacks only the title, so its error holds that one message. Row two has a
        // non-numeric year, a non-numeric quantity and a negative price; its three messages join
        // with "; " in column order and its amount stays null. Row three gives quantity and price
        // as text cells that still parse: 4 × 12.5 = 50.
        var rows = (await Read(await FillTemplate(
            new object[] { "", "Tác giả", "", "", "", 2, 1000 },
            new object[] { "Sách A", "", "", "năm", "", "ba", -5 },
            new object[] { "Sách B", "", "", "", "", "4", "12.5" }))).EnumerateArray().ToList();

        Assert.Equal("Thiếu nhan đề", rows[0].GetProperty("error").GetString());
        Assert.Equal("Năm xuất bản không hợp lệ; Số lượng không hợp lệ; Đơn giá không hợp lệ", rows[1].GetProperty("error").GetString());
        Assert.Equal(JsonValueKind.Null, rows[1].GetProperty("amount").ValueKind);
        Assert.Equal(50m, rows[2].GetProperty("amount").GetDecimal());
        // An empty file and a form without a "File" part are both answered with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Upload(Array.Empty<byte>())).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await _app.Actor().PostAsync("v1.0/order-supplier/import-document", new MultipartFormDataContent { { new StringContent("x"), "Other" } })).StatusCode);
    }

    [Fact]
    public async Task ReservationRateIsReservationsOverLoansPerDocumentInThePeriod()
    {
        // One document with two copies linked to it by ParentId; the statistic is expected to
        // count the copies' line items under their document.
        var document = new NodeEntity { ApplicationId = TestApp.AppId, Type = "document", Code = "TL01", Name = "Dế Mèn" };
        var copy1 = new NodeEntity { ApplicationId = TestApp.AppId, Type = "individual", ParentId = document.Id, Code = "DK1" };
        var copy2 = new NodeEntity { ApplicationId = TestApp.AppId, Type = "individual", ParentId = document.Id, Code = "DK2" };
        _app.Seed(document, copy1, copy2);
        // Seeds one order of the given type and one line item per copy, each pointing at the order
        // by OrderId and borrowing on the order's date.
        void Order(string type, DateTime date, params NodeEntity[] copies)
        {
            var order = new OrderEntity { ApplicationId = TestApp.AppId, Type = type, CreatedOnDate = date };
            _app.Seed(copies.Select(c => (object)new OrderLineItemEntity { OrderId = order.Id, NodeId = c.Id, BorrowDate = date }).Prepend(order).ToArray());
        }
        // March holds four borrow lines (2 + 1 + 1) and one reservation line at 15:00 on its last
        // day; the April reservation falls outside the period.
        Order("borrow", new DateTime(2026, 3, 2), copy1, copy2);
        Order("borrow", new DateTime(2026, 3, 9), copy1);
        Order("borrow", new DateTime(2026, 3, 10), copy2);
        Order("reservation", new DateTime(2026, 3, 31, 15, 0, 0), copy1);
        Order("reservation", new DateTime(2026, 4, 5), copy2);

        // dateTo is midnight of 31 March, yet the reservation later that day counts, so the period
        // end is taken by whole day; the rate is 1 / 4 × 100 = 25.
        var data = (await TestApp.Json(await TestApp.Post(_app.Actor(), "v1.0/statistic/thong-ke-ti-le-dat-muon",
            new { dateFrom = new DateTime(2026, 3, 1), dateTo = new DateTime(2026, 3, 31) }))).GetProperty("data");
        var row = Assert.Single(data.EnumerateArray());
        Assert.Equal("TL01", row.GetProperty("code").GetString());
        Assert.Equal(1, row.GetProperty("reservationCount").GetInt32());
        Assert.Equal(4, row.GetProperty("borrowCount").GetInt32());
        Assert.Equal(25m, row.GetProperty("rate").GetDecimal());
    }

    private async Task<byte[]> FillTemplate(params object[][] rows)
    {
        var response = await _app.Actor().GetAsync("v1.0/order-supplier/download-document-template-file");
        var workbook = new XSSFWorkbook(await response.Content.ReadAsStreamAsync());
        var sheet = workbook.GetSheetAt(0);
        Assert.Equal("Đơn giá", sheet.GetRow(0).GetCell(6).StringCellValue);
        for (var r = 0; r < rows.Length; r++)
        {
            var row = sheet.CreateRow(r + 1);
            for (var c = 0; c < rows[r].Length; c++)
            {
                if (rows[r][c] is string text) row.CreateCell(c).SetCellValue(text);
                else row.CreateCell(c).SetCellValue(Convert.ToDouble(rows[r][c]));
            }
        }
        var stream = new MemoryStream();
        workbook.Write(stream, true);
        return stream.ToArray();
    }

    private Task<HttpResponseMessage> Upload(byte[] file) =>
        _app.Actor().PostAsync("v1.0/order-supplier/import-document", new MultipartFormDataContent { { new ByteArrayContent(file), "File", "tl.xlsx" } });

    private async Task<JsonElement> Read(byte[] file) => (await TestApp.Json(await Upload(file))).GetProperty("data");
}
