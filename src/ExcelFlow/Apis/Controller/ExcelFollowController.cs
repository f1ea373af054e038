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
    protected string AddHeaderAndBuildContentType()
    {
        // Browsers hide Content-Disposition from cross-origin scripts unless it is exposed, and
        // clients need it to read the download's file name.
        Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
        // Every download endpoint uses this type, including the PDF and Word ones.
        string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        return contentType;
    }
}
