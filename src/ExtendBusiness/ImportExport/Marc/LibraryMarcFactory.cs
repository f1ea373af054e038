/*
 * Turns MARC records into nodes saved under one parent. The input is either ISO 2709 bytes or MRK
 * text lines. Every public method parses its stream with MarcReader and passes the records to
 * SaveAsync. SaveAsync maps each record with ToNode, adds all the nodes and saves them once.
 * ToNode takes the title from 245 $a and $b and the code from control field 001. It fills metadata
 * from the MetadataFields table, where each key gathers one subfield across its listed tags.
 */
using System.Text.RegularExpressions;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.Business.Node.FilenetRecord.Models;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Marc;

public interface ILibraryMarcFactory
{
    Task<NodeEntity> ConvertMarcToNodeEntity(Guid applicationId, Guid parentId, string type, Stream stream, RequestUser actor);
    Task<List<NodeEntity>> ConvertManyMarcToNodeEntity(Guid applicationId, Guid parentId, string type, Stream stream, RequestUser actor);
    Task<List<FilenetRecordResponseModel>> ImportNlaIso2709Async(Guid applicationId, Guid parentId, string type, Stream stream, RequestUser actor);
    Task<List<string>> ReadMrkLinesFromStream(Guid applicationId, Guid parentId, string type, Stream stream, RequestUser actor);
}

public class LibraryMarcFactory : ILibraryMarcFactory
{
    /// <summary>Node metadata key, the MARC tags it is read from, and the subfield.</summary>
    private static readonly (string Key, string[] Tags, char Code)[] MetadataFields =
    {
        ("Author", new[] { "100" }, 'a'),
        ("CoAuthors", new[] { "700" }, 'a'),
        ("ISBN", new[] { "020" }, 'a'),
        ("ISSN", new[] { "022" }, 'a'),
        ("Language", new[] { "041" }, 'a'),
        ("Classification", new[] { "082" }, 'a'),
        ("Edition", new[] { "250" }, 'a'),
        ("PublishPlace", new[] { "260", "264" }, 'a'),
        ("Publisher", new[] { "260", "264" }, 'b'),
        ("PublishYear", new[] { "260", "264" }, 'c'),
        ("PhysicalDescription", new[] { "300" }, 'a'),
        ("Series", new[] { "490" }, 'a'),
        ("Notes", new[] { "500" }, 'a'),
        ("Summary", new[] { "520" }, 'a'),
        ("Subjects", new[] { "650" }, 'a'),
    };

    private readonly PlatformDbContext _db;

    public LibraryMarcFactory(PlatformDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// A limit of 1 parses only the first record. [0] cannot fail, because ReadIso2709 throws when
    /// it reads none.
    /// </summary>
    public async Task<NodeEntity> ConvertMarcToNodeEntity(Guid applicationId, Guid parentId, string type, Stream stream, RequestUser actor) =>
        (await SaveAsync(applicationId, parentId, type, MarcReader.ReadIso2709(ReadAll(stream), 1), actor))[0];

    public Task<List<NodeEntity>> ConvertManyMarcToNodeEntity(Guid applicationId, Guid parentId, string type, Stream stream, RequestUser actor) =>
        SaveAsync(applicationId, parentId, type, MarcReader.ReadIso2709(ReadAll(stream)), actor);

    /// <summary>
    /// Saves every record in the file, then maps the saved nodes to the response shape.
    /// ArchiveTypeId is parsed from metadata and is null when the key is absent or not a Guid.
    /// </summary>
    public async Task<List<FilenetRecordResponseModel>> ImportNlaIso2709Async(Guid applicationId, Guid parentId, string type, Stream stream, RequestUser actor)
    {
        var nodes = await SaveAsync(applicationId, parentId, type, MarcReader.ReadIso2709(ReadAll(stream)), actor);
        return nodes.Select(n => new FilenetRecordResponseModel
        {
            Id = n.Id,
            Code = n.Code,
            Name = n.Name,
            Type = n.Type,
            ParentId = n.ParentId,
            ArchiveTypeId = Guid.TryParse(n.Metadata.GetValueOrDefault("ArchiveTypeId"), out var archiveTypeId) ? archiveTypeId : null,
            Metadata = n.Metadata,
            CreatedOnDate = n.CreatedOnDate
        }).ToList();
    }

    /// <summary>
    /// Reads the stream to its end and saves the parsed records, then returns the raw lines.
    /// Disposing the StreamReader also closes the caller's stream.
    /// </summary>
    public async Task<List<string>> ReadMrkLinesFromStream(Guid applicationId, Guid parentId, string type, Stream stream, RequestUser actor)
    {
        using var reader = new StreamReader(stream);
        var lines = new List<string>();
        while (await reader.ReadLineAsync() is { } line)
        {
            lines.Add(line);
        }
        await SaveAsync(applicationId, parentId, type, MarcReader.ReadMrk(lines), actor);
        return lines;
    }

    /// <summary>
    /// Copies from the stream's current position to its end.
    /// </summary>
    private static byte[] ReadAll(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }

    private async Task<List<NodeEntity>> SaveAsync(Guid applicationId, Guid parentId, string type, List<MarcRecord> records, RequestUser actor)
    {
        // All nodes are added before one SaveChangesAsync. If parsing throws earlier, nothing is
        // saved.
        var nodes = records.Select(r => ToNode(r, applicationId, parentId, type, actor.UserId)).ToList();
        _db.Nodes.AddRange(nodes);
        await _db.SaveChangesAsync();
        return nodes;
    }

    private static NodeEntity ToNode(MarcRecord record, Guid applicationId, Guid parentId, string type, Guid userId)
    {
        // Uses the first 245 $a and $b, cleaned, drops the empty ones and joins the rest with " :
        // ". For example, $a "Marc basics :" and $b "a primer /" give "Marc basics : a primer".
        var title = string.Join(" : ", new[] { 'a', 'b' }.Select(c => Clean(record.Values("245", c).FirstOrDefault())).Where(v => v != ""));
        var node = new NodeEntity
        {
            ApplicationId = applicationId,
            ParentId = parentId == Guid.Empty ? null : parentId,
            Type = type,
            Code = record.Fields.FirstOrDefault(f => f.Tag == "001")?.Data?.Trim(),
            Name = title == "" ? null : title,
            CreatedByUserId = userId
        };
        foreach (var (key, tags, code) in MetadataFields)
        {
            // Values are taken from every listed tag in table order, so 260 comes before 264. They
            // are cleaned, and blank values and duplicates are removed.
            var values = tags.SelectMany(t => record.Values(t, code)).Select(Clean).Where(v => v != "").Distinct().ToList();
            if (values.Count > 0)
            {
                // PublishYear keeps the first run of digits from the first value: "c2019." becomes
                // "2019". A value with no digits stores "". Other keys join all values with "; ".
                node.Metadata[key] = key == "PublishYear" ? Regex.Match(values[0], @"\d+").Value : string.Join("; ", values);
            }
        }
        return node;
    }

    /// <summary>Drops the ISBD punctuation that ends a MARC subfield (" /", " :", " ;", ",", ".").</summary>
    private static string Clean(string? value) => (value ?? "").Trim().TrimEnd('/', ':', ';', ',', '.', '=').Trim();
}
