/*
 * Takes uploaded MARC-family files and hands them to a library MARC factory, which converts them
 * for a target given by the id and type query parameters. All four actions follow the same steps:
 * resolve the application id, reject a missing or empty file with 400, copy the upload into a
 * memory stream rewound to its start, then call one factory method with the actor. They differ in
 * the factory method called and in error handling. Three turn any exception into a fixed 500
 * message, while nla/import returns 400 carrying the exception's message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Marc;
using GALREVAN.Metadata.Models;
using GALREVAN.Framework.Business;
using Microsoft.OpenApi.Models;
using GALREVAN.FileManagementService.Entities;

namespace GALREVAN.SLibrary.ExtendApis.Controllers
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/library/marcs")]
    [ApiController]
    public class MarcController : ApiControllerBase
    {
        /// <summary>
        /// This is the controller's only service dependency, and every action routes its stream
        /// through one of this factory's methods.
        /// </summary>
        private readonly ILibraryMarcFactory _libraryMarc;

        public MarcController(
            IHttpRequestHelper httpRequestHelper,
            ILogger<ApiControllerBase> logger,
            ILibraryMarcFactory libraryMarc
        )
            : base(httpRequestHelper, logger) {
            _libraryMarc = libraryMarc;
        }

        [HttpPost("many/import")]
        [ProducesResponseType(typeof(NodeEntity), 200)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> ImportManyMarc([FromQuery] Guid id, [FromQuery] string type, [FromForm] FileRequestModel model)
        {
            return await ExecuteFunction(
                async (actor, applicationId) =>
                {
                    var appId = applicationId ?? actor.ApplicationId;
                    // A form without a file part and a zero-byte upload both end here, before
                    // anything is copied.
                    if (model.File == null || model.File.Length == 0)
                    {
                        return BadRequest("Invalid MARC file.");
                    }

                    try
                    {
                        // The whole upload is buffered in memory. The using declaration disposes
                        // the stream when the try block ends, after the awaited factory call has
                        // finished with it.
                        using var stream = new MemoryStream();
                        await model.File.CopyToAsync(stream);
                        // CopyToAsync leaves the position at the end, so without this rewind the
                        // factory would start reading at the end of the stream and see no data.
                        stream.Position = 0;

                        var result = await _libraryMarc.ConvertManyMarcToNodeEntity(appId, id, type, stream, actor);
                        return Ok(result);
                    }
                    catch (Exception)
                    {
                        // The exception's details are not passed to the client, which only gets
                        // this fixed text.
                        return StatusCode(500, "An error occurred while processing the MARC file.");
                    }
                }
            );
        }

        [HttpPost("nla/import")]
        [ProducesResponseType(typeof(List<GALREVAN.SLibrary.Business.Node.FilenetRecord.Models.FilenetRecordResponseModel>), 200)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> ImportNlaIso2709([FromQuery] Guid id, [FromQuery] string type, [FromForm] FileRequestModel model)
        {
            return await ExecuteFunction<IActionResult>(
                async (actor, applicationId) =>
                {
                    // Unlike the other actions, the application id is resolved inline in the
                    // factory call below rather than before this check.
                    if (model.File == null || model.File.Length == 0)
                    {
                        return BadRequest("Invalid MARC ISO 2709 file.");
                    }

                    try
                    {
                        using var stream = new MemoryStream();
                        await model.File.CopyToAsync(stream);
                        stream.Position = 0;

                        var result = await _libraryMarc.ImportNlaIso2709Async(applicationId ?? actor.ApplicationId, id, type, stream, actor);
                        return Ok(result);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from copying or from the factory becomes a 400 whose body
                        // is the exception message.
                        return BadRequest(ex.Message);
                    }
                }
            );
        }

        [HttpPost("import")]
        [ProducesResponseType(typeof(NodeEntity), 200)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> ImportMarc([FromQuery] Guid id, [FromQuery] string type, [FromForm] FileRequestModel model)
        {
            return await ExecuteFunction(
                async (actor, applicationId) =>
                {
                    var appId = applicationId ?? actor.ApplicationId;
                    if (model.File == null || model.File.Length == 0)
                    {
                        return BadRequest("Invalid MARC file.");
                    }

                    try
                    {
                        using var stream = new MemoryStream();
                        await model.File.CopyToAsync(stream);
                        stream.Position = 0;

                        // Follows the same steps as many/import but calls ConvertMarcToNodeEntity;
                        // the 200 response is declared as a NodeEntity.
                        var result = await _libraryMarc.ConvertMarcToNodeEntity(appId, id, type, stream, actor);
                        return Ok(result);
                    }
                    catch (Exception)
                    {
                        return StatusCode(500, "An error occurred while processing the MARC file.");
                    }
                }
            );
        }

        /// <summary>
        /// Import MRK file and return the lines read from it
        /// </summary>
        /// <param name="model">MRK file content</param>
        /// <returns>lines</returns>
        [HttpPost("import/mrk")]
        [ProducesResponseType(typeof(NodeEntity), 200)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> ImportMrk([FromQuery] Guid id, [FromQuery] string type, [FromForm] FileRequestModel model)
        {
            return await ExecuteFunction(
                async (actor, applicationId) =>
                {
                    var appId = applicationId ?? actor.ApplicationId;
                    if (model.File == null || model.File.Length == 0)
                    {
                        return BadRequest("Invalid MRK file.");
                    }

                    try
                    {
                        using var stream = new MemoryStream();
                        await model.File.CopyToAsync(stream);
                        stream.Position = 0;

                        // The MRK upload goes through the same buffering as the binary imports,
                        // and the same id, type and actor are passed on.
                        var result = await _libraryMarc.ReadMrkLinesFromStream(appId, id, type, stream, actor);
                        return Ok(result);
                    }
                    catch (Exception)
                    {
                        // Failures are reported as 500 with a message naming the MRK format rather
                        // than MARC.
                        return StatusCode(500, "An error occurred while processing the MRK file.");
                    }
                }
            );
        }
    }
}
