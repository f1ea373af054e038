// Stand-in for the maker's file management service: the query of a node's children.
namespace GALREVAN.FileManagementService.Models;

public class NodeQueryModel
{
    public Guid? ParentId { get; set; }
}
