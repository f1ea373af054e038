// Stand-in for the maker's framework: the signed-in actor of a request.
namespace GALREVAN.Framework.Business;

public class RequestUser
{
    public Guid UserId { get; set; }
    public Guid ApplicationId { get; set; }
    public string? UserName { get; set; }
}
