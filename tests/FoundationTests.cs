/*
 * Checks the archive-type category lookup, the monthly library statistics store, and the refusal
 * of requests without actor headers. Each test seeds or posts rows for the main application, plus
 * contrasting rows in another group or application. It then reads them back through the API to
 * show that lists, lookups and updates stay within the caller's group and application.
 */
using System.Net;
using GALREVAN.BaseCategories.Entities;

namespace SLibrary.Tests;

public class FoundationTests : IClassFixture<TestApp>
{
    private readonly TestApp _app;

    public FoundationTests(TestApp app)
    {
        _app = app;
    }

    [Fact]
    public async Task ArchiveTypesAreListedAndFoundOnlyInTheirGroupAndApplication()
    {
        var type = new BaseCategoryEntity { ApplicationId = TestApp.AppId, GroupCode = "filenet-archive-type", Code = "SACH", Name = "Sách" };
        var otherGroup = new BaseCategoryEntity { ApplicationId = TestApp.AppId, GroupCode = "warehouse", Code = "KHO1", Name = "Kho 1" };
        var otherApp = new BaseCategoryEntity { ApplicationId = TestApp.OtherAppId, GroupCode = "filenet-archive-type", Code = "BAO", Name = "Báo" };
        _app.Seed(type, otherGroup, otherApp);
        var client = _app.Actor();

        // The search "sa" matches SACH although the case differs. KHO1 sits in another group and
        // BAO in another application, so the count is 1.
        var list = await TestApp.Json(await client.GetAsync("v1.0/archive-type?textSearch=sa"));
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        Assert.Equal("SACH", list.GetProperty("data")[0].GetProperty("code").GetString());

        var found = await TestApp.Json(await client.GetAsync($"v1.0/archive-type/{type.Id}"));
        Assert.Equal("Sách", found.GetProperty("data").GetProperty("name").GetString());
        // A category outside the archive-type group, or one from another application, is answered
        // with null data rather than an error status.
        var wrongGroup = await TestApp.Json(await client.GetAsync($"v1.0/archive-type/{otherGroup.Id}"));
        Assert.Equal(System.Text.Json.JsonValueKind.Null, wrongGroup.GetProperty("data").ValueKind);
        var wrongApp = await TestApp.Json(await client.GetAsync($"v1.0/archive-type/{otherApp.Id}"));
        Assert.Equal(System.Text.Json.JsonValueKind.Null, wrongApp.GetProperty("data").ValueKind);
    }

    [Fact]
    public async Task MonthlyStatisticsAreSavedUpdatedAndReadByYearAndMonth()
    {
        var client = _app.Actor();
        await TestApp.Json(await TestApp.Post(client, "v1.0/library-statistic", new { month = 3, year = 2025, totalReaders = 10, totalLoans = 4 }));
        // Posting the same month and year again overwrites the March row, so the later 12 and 5
        // are read back.
        await TestApp.Json(await TestApp.Post(client, "v1.0/library-statistic", new { month = 3, year = 2025, totalReaders = 12, totalLoans = 5 }));
        await TestApp.Json(await TestApp.Post(client, "v1.0/library-statistic", new { month = 4, year = 2025, totalReaders = 13 }));
        // Another application's March row must not change this application's figures.
        await TestApp.Json(await TestApp.Post(_app.Actor(TestApp.OtherAppId), "v1.0/library-statistic", new { month = 3, year = 2025, totalReaders = 99 }));

        var year = await TestApp.Json(await client.GetAsync("v1.0/library-statistic?year=2025"));
        Assert.Equal(2, year.GetProperty("totalCount").GetInt32());
        // March comes first in the year's list, ahead of April.
        var march = year.GetProperty("data")[0];
        Assert.Equal(3, march.GetProperty("month").GetInt32());
        Assert.Equal(12, march.GetProperty("totalReaders").GetInt32());
        Assert.Equal(5, march.GetProperty("totalLoans").GetInt32());

        var april = await TestApp.Json(await client.GetAsync("v1.0/library-statistic?year=2025&month=4"));
        Assert.Equal(13, Assert.Single(april.GetProperty("data").EnumerateArray()).GetProperty("totalReaders").GetInt32());
    }

    [Fact]
    public async Task RequestWithoutActorHeadersIsUnauthorized()
    {
        // A bare client from CreateClient, unlike one from Actor(), gets 401.
        var response = await _app.CreateClient().GetAsync("v1.0/library-statistic?year=2025");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
