/*
 * Base for the file-download controllers: it passes its dependencies to ApiControllerBase and
 * gives subclasses one helper, which exposes Content-Disposition to cross-origin callers and
 * returns the response content type.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.SLibrary.ExcelFlow.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller;

public class ExcelFollowController : ApiControllerBase
{
    public ExcelFollowController(IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger) : base(
        httpRequestHelper, logger)
    {
    }
    protected string AddHeaderAndBuildContentType(string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
    {
        // Without this header, browser scripts on another origin cannot read the suggested file
        // name. The call needs a live Response, so subclasses call the helper inside a request.
        Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
        // The spreadsheet type unless the endpoint names its own.
        return contentType;
    }
}
