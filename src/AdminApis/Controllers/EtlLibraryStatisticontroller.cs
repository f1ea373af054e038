/*
 * Exposes two endpoints over the ETL library statistic service. A POST hands the posted query
 * model to the service's save operation. A GET builds a query model from the month and year query
 * parameters and fetches statistics. Both run inside the base ExecuteFunction wrapper, which
 * supplies the acting user and an optional application id; a supplied application id wins, and
 * otherwise the user's own is used.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.SLibrary.Business;
using GALREVAN.SLibrary.Entities;
using GALREVAN.SLibrary.Entities.Model;

namespace GALREVAN.SLibrary.AdminApis.Controllers
{
    [Route("v{api-version:apiVersion}/library-statistic")]
    [ApiController]
    public class EtlLibraryStatisticontroller : ApiControllerBase
    {
        private readonly IEtlLibraryStatisticService _EtlLibraryStatisticService;

        public EtlLibraryStatisticontroller(
            IEtlLibraryStatisticService EtlLibraryStatisticService,
            IHttpRequestHelper httpRequestHelper,
            ILogger<ApiControllerBase> logger
           )
            : base(httpRequestHelper, logger)
        {

            _EtlLibraryStatisticService = EtlLibraryStatisticService;
        }

        [HttpPost]
        [ProducesResponseType(typeof(ResponsePagination<EtlLibraryStatistic>), 200)]
        public async Task<IActionResult> Statistic(ETLLibraryStatisticQueryModel model)
        {
            return await ExecuteFunction(
                async (user, applicationId) =>
                {
                    var appId = applicationId ?? user.ApplicationId;
                   // The bound model goes to SaveAsync unchanged, and the service's result is
                   // returned as is.
                   var result=await _EtlLibraryStatisticService.SaveAsync(appId, model);
                    return result;
                }
            );
        }

        [HttpGet]
        [ProducesResponseType(typeof(ResponsePagination<EtlLibraryStatistic>), 200)]
        public async Task<IActionResult> GetAsync([FromQuery] int? month, [FromQuery] int year)
        {
            return await ExecuteFunction(
                async (user, applicationId) =>
                {
                    var appId = applicationId ?? user.ApplicationId;

                    var queryModel = new ETLLibraryStatisticQueryModel();

                    // Month is copied only when supplied, so a request with just a year leaves
                    // Month at whatever the query model initialises it to. Year is set on every
                    // request.
                    if (month != null)
                    {
                        queryModel.Month = month.Value;
                    }

                    queryModel.Year = year;

                    var result = await _EtlLibraryStatisticService.GetAsync(appId, queryModel);

                    return result;
                }
            );
        }
    }
}
