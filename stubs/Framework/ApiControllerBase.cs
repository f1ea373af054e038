// Stand-in for the maker's framework: the base of every API controller.
using System.Net;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace GALREVAN.Framework.ApiUtils.Controllers;

public abstract class ApiControllerBase : ControllerBase
{
    private readonly IHttpRequestHelper _httpRequestHelper;
    private readonly ILogger<ApiControllerBase> _logger;

    protected ApiControllerBase(IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger)
    {
        _httpRequestHelper = httpRequestHelper;
        _logger = logger;
    }

    protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> function)
    {
        var actor = _httpRequestHelper.GetActor(Request);
        if (actor == null)
        {
            return StatusCode(401, new ResponseError(HttpStatusCode.Unauthorized, "Missing X-User-Id or X-Application-Id."));
        }
        try
        {
            var result = await function(actor, _httpRequestHelper.GetApplicationId(Request));
            return result switch
            {
                IActionResult actionResult => actionResult,
                Response response => StatusCode((int)response.Code, response),
                _ => Ok(new ResponseObject<T>(result))
            };
        }
        catch (ArgumentException ex)
        {
            _logger.LogWarning(ex, "Bad request");
            return BadRequest(new ResponseError(HttpStatusCode.BadRequest, ex.Message));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Request failed");
            return StatusCode(500, new ResponseError(HttpStatusCode.InternalServerError, ex.Message));
        }
    }
}
