/*
 * Provides read-only lookups of archive types through the generic base category service, pinned to
 * the category key "filenet-archive-type". A GET with query parameters returns the filtered set,
 * and a GET with an id returns one entry. Both use the request's application id, or the acting
 * user's when none is supplied.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseCategories.Models;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller
{
    [ApiController]
    [Route("v{api-version:apiVersion}/archive-type")]
    [ApiVersion("1.0")]
    public class ArchiveTypeController : ApiControllerBase
    {
        private readonly IBaseCategoryService _baseCategoryService;

        public ArchiveTypeController(IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger, IBaseCategoryService baseCategoryService) : base(httpRequestHelper, logger)
        {
            _baseCategoryService = baseCategoryService;
        }

        [HttpGet]
        public async Task<IActionResult> GetFilter([FromQuery]BaseCategoryQueryModel queryModel)
        {
            return await ExecuteFunction(
                async (actor, applicationId) =>
                {
                    // The fixed category key keeps this endpoint within archive types, and filters
                    // from the query model apply only inside that category.
                    var result = await _baseCategoryService.GetAllAsync(applicationId ?? actor.ApplicationId, "filenet-archive-type", queryModel);
                    return result;
                }
            );
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> GetById(Guid id)
        {
            return await ExecuteFunction(
                async (actor, applicationId) =>
                {
                    // Looks up the entry by Guid within the same fixed category.
                    var result = await _baseCategoryService.FindAsync(applicationId ?? actor.ApplicationId, "filenet-archive-type", id);
                    return result;
                }
            );
        }
    }
}
