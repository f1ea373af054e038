/*
 * Imports archive records from a spreadsheet into one record collection, and exports record cards
 * as a two-column sheet. The import checks that the collection exists. It loads the archive-type
 * categories and the codes already used in the collection, then validates each row in sheet order.
 * Valid rows become record nodes with their extra cells kept as metadata. The nodes are added and
 * saved together, then mapped to response models. The export filters records by ids and/or
 * collection and resolves archive type ids to category names. It writes one card block per record.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.Business.Node.FilenetRecord.Models;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.FileNetRecord;

public interface IImportFileNetRecordService
{
    Task<FileNetRecordImportResultModel> ImportFileNetRecordFile(Guid applicationId, FileNetRecordRequestModel model, RequestUser actor);
    Task<MemoryStream> ExportFilePhichOfFileNetRecord(Guid applicationId, NodeImportFilePhichModel queryModel, RequestUser actor);
}

public class ImportFileNetRecordService : IImportFileNetRecordService
{
    /// <summary>
    /// The category group that holds archive types. The import matches codes against it and the
    /// export turns ids into names with it.
    /// </summary>
    private const string ArchiveTypeGroup = "filenet-archive-type";
    /// <summary>
    /// The node type of the records this service creates and exports.
    /// </summary>
    private const string RecordType = "filenet-record";
    private readonly PlatformDbContext _db;

    public ImportFileNetRecordService(PlatformDbContext db)
    {
        _db = db;
    }

    /// <summary>Sheet columns: code, title, archive type code, start date, end date, number of pages, notes.</summary>
    public async Task<FileNetRecordImportResultModel> ImportFileNetRecordFile(Guid applicationId, FileNetRecordRequestModel model, RequestUser actor)
    {
        var upload = await ExcelHelper.ReadUpload(model.File);
        // The collection has to be a "record-collection" node of the same application. A null
        // RecordCollectionId matches no node, so it throws too.
        var collection = await _db.Nodes.FirstOrDefaultAsync(n => n.ApplicationId == applicationId &&
            n.Type == "record-collection" && n.Id == model.RecordCollectionId)
            ?? throw new ArgumentException("Không tìm thấy bộ sưu tập hồ sơ.");
        var archiveTypes = await _db.BaseCategories
            .Where(c => c.ApplicationId == applicationId && c.GroupCode == ArchiveTypeGroup).ToListAsync();
        // Only codes of records already in this collection count as taken. Null codes are dropped,
        // and the comparison ignores case.
        var codes = (await _db.Nodes.Where(n => n.ApplicationId == applicationId && n.Type == RecordType && n.ParentId == collection.Id)
            .Select(n => n.Code).ToListAsync()).Where(c => c != null).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var rows = ExcelHelper.ReadRows(new MemoryStream(upload));
        var result = new FileNetRecordImportResultModel();
        var nodes = new List<NodeEntity>();
        for (var i = 0; i < rows.Count; i++)
        {
            // Cells are trimmed, and a column beyond the row's end reads as "".
            string Cell(int c) => c < rows[i].Cells.Length ? rows[i].Cells[c].Trim() : "";
            var code = Cell(0);
            var archiveType = archiveTypes.FirstOrDefault(t => string.Equals(t.Code, Cell(2), StringComparison.OrdinalIgnoreCase));
            // The checks run in order: missing code or title, then a code already used, then an
            // archive type code that names no category. A blank archive type is allowed. For
            // example, a taken code is reported as a duplicate even when its archive type is
            // unknown.
            var error = code == "" || Cell(1) == "" ? "Thiếu mã hồ sơ hoặc tiêu đề"
                : codes.Contains(code) ? "Mã hồ sơ đã có trong bộ sưu tập"
                : Cell(2) != "" && archiveType == null ? "Không tìm thấy loại lưu trữ " + Cell(2)
                : null;
            if (error != null)
            {
                result.SkippedRows.Add(new FileNetRecordSkippedRowModel { Row = rows[i].Row, Code = code, Error = error });
                continue;
            }
            // The code is recorded only after validation, so a later row with the same code is
            // skipped as a duplicate.
            codes.Add(code);
            var metadata = new Dictionary<string, string>
            {
                ["ArchiveTypeId"] = archiveType?.Id.ToString() ?? "",
                ["StartDate"] = Cell(3),
                ["EndDate"] = Cell(4),
                ["PageCount"] = Cell(5),
                ["Note"] = Cell(6)
            };
            nodes.Add(new NodeEntity
            {
                ApplicationId = applicationId,
                ParentId = collection.Id,
                Type = RecordType,
                Code = code,
                Name = Cell(1),
                Metadata = metadata.Where(m => m.Value != "").ToDictionary(m => m.Key, m => m.Value),
                CreatedByUserId = actor.UserId
            });
        }
        // All rows go in one save. The response below is built from the same entity objects after
        // that save.
        _db.Nodes.AddRange(nodes);
        await _db.SaveChangesAsync();
        result.Records = nodes.Select(n => new FilenetRecordResponseModel
        {
            Id = n.Id,
            Code = n.Code,
            Name = n.Name,
            Type = n.Type,
            ParentId = n.ParentId,
            ArchiveTypeId = ArchiveTypeId(n),
            Metadata = n.Metadata,
            CreatedOnDate = n.CreatedOnDate
        }).ToList();
        return result;
    }

    /// <summary>One card block per record: label and value lines, a blank line between cards.</summary>
    public async Task<MemoryStream> ExportFilePhichOfFileNetRecord(Guid applicationId, NodeImportFilePhichModel queryModel, RequestUser actor)
    {
        // With neither ids nor a collection given, every record of the application is exported.
        var query = _db.Nodes.Where(n => n.ApplicationId == applicationId && n.Type == RecordType);
        // Both filters apply together: an id list and a collection select the listed records that
        // are in that collection.
        if (queryModel.Ids is { Count: > 0 })
        {
            query = query.Where(n => queryModel.Ids.Contains(n.Id));
        }
        if (queryModel.RecordCollectionId != null)
        {
            query = query.Where(n => n.ParentId == queryModel.RecordCollectionId);
        }
        var records = await query.OrderBy(n => n.Code).ToListAsync();
        var archiveTypes = await _db.BaseCategories
            .Where(c => c.ApplicationId == applicationId && c.GroupCode == ArchiveTypeGroup)
            .ToDictionaryAsync(c => c.Id, c => c.Name);
        // A missing metadata key prints as an empty cell.
        string Meta(NodeEntity n, string key) => n.Metadata.GetValueOrDefault(key) ?? "";
        // Each record gives seven rows, six label/value pairs and an empty row. A record with no
        // usable archive type id shows "". An id that names no category gives a null cell.
        var rows = records.SelectMany(n => new[]
        {
            new object?[] { "Mã hồ sơ", n.Code },
            new object?[] { "Tiêu đề", n.Name },
            new object?[] { "Loại lưu trữ", ArchiveTypeId(n) is Guid id ? archiveTypes.GetValueOrDefault(id) : "" },
            new object?[] { "Ngày bắt đầu", Meta(n, "StartDate") },
            new object?[] { "Ngày kết thúc", Meta(n, "EndDate") },
            new object?[] { "Ghi chú", Meta(n, "Note") },
            Array.Empty<object?>()
        });
        return ExcelHelper.WriteExcelTable("PHÍCH HỒ SƠ", new[] { "Mục", "Nội dung" }, rows);
    }

    /// <summary>
    /// A missing or non-Guid ArchiveTypeId gives null.
    /// </summary>
    private static Guid? ArchiveTypeId(NodeEntity node) =>
        Guid.TryParse(node.Metadata.GetValueOrDefault("ArchiveTypeId"), out var id) ? id : null;
}
