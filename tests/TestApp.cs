/*
 * Hosts the real program in memory for the tests. Both connection strings point at SQLite files in
 * a temporary folder created for each factory instance, so each test class fixture works on its
 * own database files. Actor builds clients that carry the user, application and user-name headers.
 * Seed writes rows straight through the platform context, and Json and Post wrap HTTP calls.
 */
using System.Net.Http.Json;
using System.Text.Json;
using GALREVAN.Platform;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace SLibrary.Tests;

/// <summary>The real program on fresh SQLite files, with a client that carries the actor headers.</summary>
public class TestApp : WebApplicationFactory<Program>
{
    public static readonly Guid AppId = Guid.Parse("22222222-2222-2222-2222-222222222222");
    public static readonly Guid OtherAppId = Guid.Parse("33333333-3333-3333-3333-333333333333");
    public static readonly Guid UserId = Guid.Parse("11111111-1111-1111-1111-111111111111");
    /// <summary>
    /// Evaluated when the factory is constructed, so every TestApp instance gets a separate folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("slibrary-test").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:SLibrary", $"Data Source={Path.Combine(_folder, "slibrary.db")}");
        builder.UseSetting("ConnectionStrings:Platform", $"Data Source={Path.Combine(_folder, "platform.db")}");
    }

    public HttpClient Actor(Guid? applicationId = null)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Add("X-User-Id", UserId.ToString());
        // Defaults to AppId. Passing another id keeps a test away from the rows seeded under
        // AppId.
        client.DefaultRequestHeaders.Add("X-Application-Id", (applicationId ?? AppId).ToString());
        client.DefaultRequestHeaders.Add("X-User-Name", "tester");
        return client;
    }

    /// <summary>The one seeding helper: puts rows into the platform file.</summary>
    public void Seed(params object[] rows)
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
        // All given rows are saved by one SaveChanges on a context taken from a fresh scope.
        db.AddRange(rows);
        db.SaveChanges();
    }

    public static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // The assertion message carries the status code and body, so a failed request shows what
        // the server answered.
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {text}");
        return JsonDocument.Parse(text).RootElement;
    }

    public static Task<HttpResponseMessage> Post(HttpClient client, string url, object body) =>
        client.PostAsJsonAsync(url, body);
}
