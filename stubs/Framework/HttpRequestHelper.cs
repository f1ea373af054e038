// Stand-in for the maker's sign-in service: the actor comes from request headers.
using GALREVAN.Framework.Business;
using Microsoft.AspNetCore.Http;

namespace GALREVAN.Framework.ApiUtils.Utils;

public interface IHttpRequestHelper
{
    /// <summary>The actor named by X-User-Id, X-Application-Id and X-User-Name; null when absent.</summary>
    RequestUser? GetActor(HttpRequest request);

    /// <summary>The application id given explicitly with the query parameter applicationId.</summary>
    Guid? GetApplicationId(HttpRequest request);
}

public class HttpRequestHelper : IHttpRequestHelper
{
    public RequestUser? GetActor(HttpRequest request)
    {
        if (!Guid.TryParse(request.Headers["X-User-Id"], out var userId) ||
            !Guid.TryParse(request.Headers["X-Application-Id"], out var applicationId))
        {
            return null;
        }
        return new RequestUser { UserId = userId, ApplicationId = applicationId, UserName = request.Headers["X-User-Name"] };
    }

    public Guid? GetApplicationId(HttpRequest request) =>
        Guid.TryParse(request.Query["applicationId"], out var id) ? id : null;
}
