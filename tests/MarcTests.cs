/*
 * Tests the MARC import routes with a file built inside the test. Iso encodes two records as ISO
 * 2709 bytes, and Upload posts them under a new parent id. Summary reduces each result to name,
 * code, parent, type and five metadata values, which are compared with Expected both in the answer
 * and, through Saved, in the database. The NLA route's error messages are provoked by empty,
 * foreign, cut and altered bytes. The MRK route is fed the same records as text.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Platform;
using Microsoft.Extensions.DependencyInjection;

namespace SLibrary.Tests;

public class MarcTests : IClassFixture<TestApp>
{
    private readonly TestApp _app;
    private static readonly byte[] Junk = Encoding.ASCII.GetBytes("not a marc file");
    /// <summary>
    /// Each entry is a three-character tag followed by the field as in MRK: a backslash stands for
    /// a blank indicator, and $ comes before each subfield code.
    /// </summary>
    private static readonly string[][] Records =
    {
        new[] { "001TL001", "02010$a9786041000001", "1001\\$aNguyễn Văn An.", "24510$aLập trình C# :$bcơ bản /$cNguyễn Văn An", "260\\\\$aHà Nội :$bNXB Trẻ,$cc2020.", "650\\7$aTin học", "650\\7$aLập trình" },
        new[] { "001TL002", "020\\\\$a0306406152", "1001\\$aSmith, John.", "24510$aData structures", "264\\1$aNew York :$bAcme,$c2019." },
    };

    public MarcTests(TestApp app)
    {
        _app = app;
    }

    /// <summary>Writes ISO 2709; a field is its tag and its MRK-like text.</summary>
    private static byte[] Iso(string[][] records)
    {
        var output = new List<byte>();
        foreach (var fields in records)
        {
            var (directory, body) = (new StringBuilder(), new List<byte>());
            foreach (var field in fields)
            {
                // Blank indicators become spaces, $ becomes the 0x1F subfield delimiter, and 0x1E
                // ends the field. Lengths are UTF-8 byte counts, so accented letters are measured
                // correctly.
                var bytes = Encoding.UTF8.GetBytes(field[3..].Replace('\\', ' ').Replace('$', '\x1F') + "\x1E");
                // Each directory entry is 12 characters: the tag, a four-digit length, and a
                // five-digit start within the body.
                directory.Append($"{field[..3]}{bytes.Length:D4}{body.Count:D5}");
                body.AddRange(bytes);
            }
            // The base address is the 24-byte leader plus the directory plus its 0x1E terminator.
            // Seven fields give 84 + 25 = 109.
            var baseAddress = 25 + directory.Length;
            // The record length adds the body and the 0x1D record terminator. The fixed leader
            // pieces make 24 characters in total.
            output.AddRange(Encoding.ASCII.GetBytes($"{baseAddress + body.Count + 1:D5}nam a22{baseAddress:D5} a 4500{directory}\x1E"));
            output.AddRange(body);
            output.Add(0x1D);
        }
        return output.ToArray();
    }

    private Task<HttpResponseMessage> Upload(string route, byte[] file, Guid parentId) =>
        _app.Actor().PostAsync($"v1.0/library/marcs/{route}?id={parentId}&type=document",
            new MultipartFormDataContent { { new ByteArrayContent(file), "File", "records.mrc" } });

    /// <summary>
    /// The title joins 245 $a and $b with trailing punctuation dropped, as are the author,
    /// publisher and year. The second record takes publisher and year from 264, and a record
    /// without 650 leaves Subjects empty.
    /// </summary>
    private static string[] Expected(Guid parentId) => new[]
    {
        $"Lập trình C# : cơ bản|TL001|{parentId}|document|Nguyễn Văn An|NXB Trẻ|2020|9786041000001|Tin học; Lập trình",
        $"Data structures|TL002|{parentId}|document|Smith, John|Acme|2019|0306406152|",
    };

    private static IEnumerable<string> Summary(IEnumerable<NodeEntity> nodes) => nodes.Select(n => $"{n.Name}|{n.Code}|{n.ParentId}|{n.Type}|" +
        string.Join("|", new[] { "Author", "Publisher", "PublishYear", "ISBN", "Subjects" }.Select(k => n.Metadata.GetValueOrDefault(k))));

    /// <summary>
    /// Deserialises the whole body, not a data property, with the web defaults.
    /// </summary>
    private static async Task<T> Answer<T>(HttpResponseMessage response) => (await TestApp.Json(response)).Deserialize<T>(JsonSerializerOptions.Web)!;

    /// <summary>
    /// Reads the saved nodes straight from the database in a fresh scope and sorts them by code.
    /// </summary>
    private IEnumerable<string> Saved(Guid parentId) => Summary(_app.Services.CreateScope().ServiceProvider.GetRequiredService<PlatformDbContext>()
        .Nodes.Where(n => n.ParentId == parentId && n.ApplicationId == TestApp.AppId).ToList().OrderBy(n => n.Code));

    [Fact]
    public async Task ImportSavesTheFirstRecordAndManyImportSavesAll()
    {
        var (one, many) = (Guid.NewGuid(), Guid.NewGuid());
        // Plain import keeps only the first record of the file.
        Assert.Equal(Expected(one)[..1], Summary(new[] { await Answer<NodeEntity>(await Upload("import", Iso(Records), one)) }));
        Assert.Equal(Expected(one)[..1], Saved(one));
        Assert.Equal(Expected(many), Summary(await Answer<NodeEntity[]>(await Upload("many/import", Iso(Records), many))));
        Assert.Equal(Expected(many), Saved(many));
        Assert.Equal(HttpStatusCode.BadRequest, (await Upload("import", Array.Empty<byte>(), one)).StatusCode);
        // Bytes that do not parse give 500 on this route, not 400.
        Assert.Equal(HttpStatusCode.InternalServerError, (await Upload("many/import", Junk, many)).StatusCode);
    }

    [Fact]
    public async Task NlaImportSavesEveryRecordAndAnswersTheReadersFaults()
    {
        var parentId = Guid.NewGuid();
        var file = Iso(Records);
        Assert.Equal(Expected(parentId), Summary(await Answer<NodeEntity[]>(await Upload("nla/import", file, parentId))));

        async Task Rejected(byte[] bytes, string message)
        {
            var response = await Upload("nla/import", bytes, parentId);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains(message, await response.Content.ReadAsStringAsync());
        }
        await Rejected(Array.Empty<byte>(), "Invalid MARC ISO 2709 file.");
        await Rejected(Junk, "record 1 has a bad number");
        // Cutting the last ten bytes leaves record 2 short of its stated length.
        await Rejected(file[..^10], "record 2 is truncated");
        var moved = (byte[])file.Clone();
        // Byte 24 + 12 + 7 is the first digit of the start position in the second directory entry,
        // which is field 020. A 9 there points far past the record's end.
        moved[24 + 12 + 7] = (byte)'9';
        await Rejected(moved, "record 1 has field 020 outside the record");
        // The rejected uploads added nothing to the saved records.
        Assert.Equal(Expected(parentId), Saved(parentId));
    }

    [Fact]
    public async Task MrkImportSavesItsRecordsAndAnswersItsLines()
    {
        var parentId = Guid.NewGuid();
        // Each record becomes an =LDR line followed by one =TAG line per field, with a blank line
        // between records.
        var text = string.Join("\n\n", Records.Select(r => "=LDR  00000nam\\\\22000000a\\4500\n" + string.Join("\n", r.Select(f => $"={f[..3]}  {f[3..]}"))));
        // The route answers with the text's lines, the blank separators included.
        Assert.Equal(text.Split('\n'), await Answer<string[]>(await Upload("import/mrk", Encoding.UTF8.GetBytes(text), parentId)));
        Assert.Equal(Expected(parentId), Saved(parentId));
    }
}
