using GALREVAN.SLibrary.Business.Node.FilenetRecord.Models;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;

/// <summary>The answer of the record import: the saved records and the skipped rows with their fault.</summary>
public class FileNetRecordImportResultModel
{
    public List<FilenetRecordResponseModel> Records { get; set; } = new();
    public List<FileNetRecordSkippedRowModel> SkippedRows { get; set; } = new();
}

public class FileNetRecordSkippedRowModel
{
    public int Row { get; set; }
    public string? Code { get; set; }
    public string Error { get; set; } = "";
}
