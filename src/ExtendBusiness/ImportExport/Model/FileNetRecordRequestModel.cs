using Microsoft.AspNetCore.Http;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;

/// <summary>The form of the record import: the sheet and the record collection it goes into.</summary>
public class FileNetRecordRequestModel
{
    public IFormFile? File { get; set; }
    public Guid? RecordCollectionId { get; set; }
}
