namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;

/// <summary>The records of the card sheet: by ids and/or by record collection.</summary>
public class NodeImportFilePhichModel
{
    public List<Guid>? Ids { get; set; }
    public Guid? RecordCollectionId { get; set; }
}
