/*
 * Exports, templates and imports the base categories of one group, which is named by the type
 * argument, for an application. Group checks the type before any query or file is touched. The
 * import reads the upload and loads the group's existing codes into a case-insensitive set. It
 * then walks the sheet rows, records the bad ones as skipped rows and queues a new entity for each
 * good one. All queued entities are saved by a single SaveChangesAsync at the end.
 */
using GALREVAN.BaseCategories.Entities;
using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Framework.Business;
using GALREVAN.Platform;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.CategoryManagement;

public interface ICategoryManagementService
{
    Task<MemoryStream> GetFile(Guid applicationId, string type, BaseCategoryQueryModel queryModel);
    Task<MemoryStream> GetTemplateFile();
    Task<CategoryImportResultModel> ImportByFileExcel(Guid applicationId, IFormFile? file, RequestUser actor, string type);
}

/// <summary>
/// SavedCount counts the rows queued for saving. SkippedRows keeps each rejected row's sheet row
/// number, code and reason.
/// </summary>
public class CategoryImportResultModel
{
    public int SavedCount { get; set; }
    public List<FileNetRecordSkippedRowModel> SkippedRows { get; set; } = new();
}

/// <summary>The categories of the group named by type.</summary>
public class CategoryManagementService(PlatformDbContext db, IBaseCategoryService baseCategoryService) : ICategoryManagementService
{
    /// <summary>
    /// Throws for a null, empty or whitespace-only type. Any other type is returned unchanged and
    /// is not trimmed.
    /// </summary>
    private static string Group(string? type) =>
        string.IsNullOrWhiteSpace(type) ? throw new ArgumentException("Chưa chọn loại danh mục.") : type;

    public async Task<MemoryStream> GetFile(Guid applicationId, string type, BaseCategoryQueryModel queryModel)
    {
        // Only TextSearch is taken from the caller's model. PageSize int.MaxValue asks for every
        // match, so the caller's paging is ignored.
        var categories = await baseCategoryService.GetAllAsync(applicationId, Group(type),
            new BaseCategoryQueryModel { TextSearch = queryModel.TextSearch, PageSize = int.MaxValue });
        return ExcelHelper.WriteExcelTable("Danh mục " + type, new[] { "Mã danh mục", "Tên danh mục", "Thứ tự" },
            categories.Data.Select(c => new object?[] { c.Code, c.Name, c.Order }));
    }

    public Task<MemoryStream> GetTemplateFile() => ExcelHelper.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateCategoryImport.xlsx");

    public async Task<CategoryImportResultModel> ImportByFileExcel(Guid applicationId, IFormFile? file, RequestUser actor, string type)
    {
        var group = Group(type);
        var upload = await ExcelHelper.ReadUpload(file);
        // The set ignores case, so an existing "ab" blocks an imported "AB".
        var codes = (await db.BaseCategories.Where(c => c.ApplicationId == applicationId && c.GroupCode == group).Select(c => c.Code).ToListAsync())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var rows = ExcelHelper.ReadRows(new MemoryStream(upload));
        var result = new CategoryImportResultModel();
        for (var i = 0; i < rows.Count; i++)
        {
            // A missing cell reads as "". Cells are not trimmed here, so a code of only spaces is
            // neither empty nor the same as its trimmed form.
            string Cell(int c) => rows[i].Cells.ElementAtOrDefault(c) ?? "";
            var code = Cell(0);
            // codes.Add both checks for a duplicate and records the code. A second row with the
            // same code is therefore skipped. For example, rows "A" then "a" save "A" and skip "a"
            // with "Mã danh mục đã có".
            var error = code == "" ? "Thiếu mã danh mục" : !codes.Add(code) ? "Mã danh mục đã có" : null;
            if (error != null)
            {
                result.SkippedRows.Add(new FileNetRecordSkippedRowModel { Row = rows[i].Row, Code = code, Error = error });
                continue;
            }
            db.BaseCategories.Add(new BaseCategoryEntity
                { ApplicationId = applicationId, GroupCode = group, Code = code, Name = Cell(1), Order = int.TryParse(Cell(2), out var order) ? order : 0 });
            result.SavedCount++;
        }
        // One save covers all rows. If it throws, no result is returned.
        await db.SaveChangesAsync();
        return result;
    }
}
