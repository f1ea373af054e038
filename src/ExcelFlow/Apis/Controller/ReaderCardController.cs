/*
 * Serves reader-card and partner endpoints under res-partner/reader-card. Each one is a thin
 * wrapper over IReaderCardService, run inside the base ExecuteFunction, which supplies the
 * requesting user and an optional application id that falls back to the user's own. Most actions
 * turn the service's stream into a download: they copy its bytes with ToArray and return a
 * FileResult with a prefixed name and a content type from AddHeaderAndBuildContentType. The two
 * imports and the filter return the service's result as data. The zip upload queues a Hangfire
 * background job instead, serialised by a static semaphore.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.SLibrary.Models;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Hangfire;
using GALREVAN.ResContacts.Models;
using GALREVAN.SLibrary.ExcelFlow.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;

namespace GALREVAN.SLibrary.ExcelFlow.Apis.Controller
{
    [ApiController]
    [Route("v{api-version:apiVersion}/res-partner/reader-card")]
    [ApiVersion("1.0")]
    public class ReaderCardController : ExcelFollowController
    {
        /// <summary>
        /// This is the only service used by every endpoint in this controller, including the queued
        /// photo extraction.
        /// </summary>
        private readonly IReaderCardService _cardManagerService;
        /// <summary>
        /// The gate is static, so it is shared by every controller instance in this process. An
        /// initial and maximum count of 1 lets only one request at a time hold it across awaits.
        /// </summary>
        private static readonly SemaphoreSlim ZipJobGate = new(1, 1);

        public ReaderCardController(IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger,
            IReaderCardService cardManagerService) : base(httpRequestHelper, logger)
        {
            _cardManagerService = cardManagerService;
        }

        [HttpPost("export-file")]
        public async Task<IActionResult> ExportExcelByRespartner([FromBody] ResPartnerQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                // ResPartnerQueryModel from the body selects the partners that go into the
                // spreadsheet.
                var excelData =  await _cardManagerService.GetFileExcel(applicationId ?? actor.ApplicationId, queryModel);
                var stream = excelData;
                // Closing before ToArray depends on the returned stream still giving up its
                // contents after Close, as MemoryStream.ToArray does.
                stream.Close();
                // The file name is a fixed prefix plus the helper's suffix and ".xlsx".
                var fileName = "Xuat_the_ban_doc_" + ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType(),fileName);
            });
            return result;
        }


        [HttpPost("export-file-pdf")]
        public async Task<IActionResult> ExportDpfByRespartner([FromBody] ResPartnerQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var excelData =  await _cardManagerService.GetFilePdf(applicationId ?? actor.ApplicationId, queryModel);
                var stream = excelData;
                stream.Close();
                var fileName = "Xuat_the_ban_doc_" + ExcelHelper.CreateSuffixFileName() +
                               ".pdf";
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType("application/pdf"), fileName);
            });
            return result;
        }

        [HttpPost("export-user-info")]
        public async Task<IActionResult> GetInfoUserCard([FromQuery] string code)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var excelData =  await _cardManagerService.GetInfoUserCard(applicationId ?? actor.ApplicationId, code);
                var stream = excelData;
                stream.Close();
                var fileName = "Ly_lich_ban_doc_" + ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType(), fileName);
            });
            return result;
        }

        [HttpPost("import-file")]
        public async Task<IActionResult> Create([FromQuery] ReaderCardFileRequestModel model)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                // Only model.File goes to the service. The response object is returned as data
                // rather than wrapped in a file.
                var response = await _cardManagerService.ImportRespartnerFromExcelAsync(applicationId ?? actor.ApplicationId, model.File, actor);
                return response;
            });
            return result;
        }

        [HttpPost("template-file")]
        public async Task<IActionResult> GetFileTemplate()
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                // The template call takes no application id or query, so the actor and id supplied
                // by ExecuteFunction go unused here.
                var excelData =  await _cardManagerService.GetFileTemplate();
                var stream = excelData;
                stream.Close();
                var fileName = "Mau_file_the_ban_doc_" + ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType(), fileName);
            });
            return result;
        }

        [HttpPost("validate-file")]
        public async Task<IActionResult> GetFileValidate([FromQuery] ReaderCardFileRequestModel model)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                // The uploaded file is checked by the service, and its result comes back as a
                // spreadsheet download rather than a response object like import-file.
                var excelData =  await _cardManagerService.GetValidatedFile(applicationId ?? actor.ApplicationId, model.File);
                var stream = excelData;
                stream.Close();
                // This prefix has no separator before the suffix, so the suffix is joined directly
                // to "the_ban_doc".
                var fileName = "File_kiem_tra_the_ban_doc" + ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType(), fileName);
            });
            return result;
        }

        [HttpPost("import-file-zip")]
        public async Task<IActionResult> ExtractImageByZipFile([FromQuery] ReaderCardFileRequestModel model)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                // Only one photo extraction job may be queued or running at a time. The gate holds
                // the check until the job is enqueued, so two uploads cannot both pass it.
                await ZipJobGate.WaitAsync();
                try
                {
                    // The check is keyed by the service method's name through nameof. When it
                    // reports a match, nothing is saved or enqueued, and an in-queue response is
                    // returned instead of a job id.
                    if (HangfireHelper.IsJobRunning(nameof(_cardManagerService.ExtractImagesAndUpdateRespartner)))
                    {
                        return JobResponse.CreateInQueueResponse("Exporting process is already in queue.");
                    }

                    // Hangfire stores a job's arguments, so the job gets the path returned by
                    // CreateFileZip rather than the uploaded file itself.
                    var zipFilePath = await ExcelHelper.CreateFileZip(model.File);
                    // Enqueue records the call with its application id, path and actor, and
                    // returns the new job id at once. The extraction runs later on a Hangfire
                    // worker.
                    string jobId =
                        Hangfire.BackgroundJob.Enqueue(() => _cardManagerService.ExtractImagesAndUpdateRespartner(
                            applicationId ?? actor.ApplicationId, zipFilePath, actor));
                    // The response carries the job id so the caller can follow the job, with an
                    // empty message.
                    return JobResponse.CreateQueuedResponse(string.Empty, jobId);
                }
                finally
                {
                    // Releasing in finally means an exception from the check, the file save or the
                    // enqueue cannot leave the gate held. A held gate would block every later
                    // upload.
                    ZipJobGate.Release();
                }
            });
            return result;
        }

        [HttpGet("reader-card")]
        public async Task<IActionResult> ExportReaderCard([FromQuery] string? code,[FromQuery] string option,[FromQuery] string template)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var excelData =  await _cardManagerService.GetReaderCards(applicationId ?? actor.ApplicationId, code, option, template);
                var stream = excelData;
                stream.Close();
                // The name is fixed, so every single-card download gets the same name.
                var fileName = "The_ban_doc.pdf" ;
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType("application/pdf"), fileName);
            });
            return result;
        }

        [HttpPost("many-reader-cards")]
        public async Task<IActionResult> ExportManyReaderCard([FromBody] GALREVAN.SLibrary.Models.ReaderCardQueryModel queryModel,[FromQuery] string option,[FromQuery] string template)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var excelData =  await _cardManagerService.GetManyReaderCards(applicationId ?? actor.ApplicationId, queryModel, option, template);
                // using disposes the stream when the lambda returns. By then ToArray has already
                // copied the bytes into the FileResult.
                using var stream = excelData;
                // Unlike the other exports, this name uses a fresh GUID in "N" format (32 hex
                // digits, no hyphens) instead of the helper's suffix.
                var fileName = "The_ban_doc_" + Guid.NewGuid().ToString("N") +
                               ".pdf" ;
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType("application/pdf"), fileName);
            });
            return result;
        }

        [HttpPost("filter-renewal")]
        public async Task<IActionResult> ExportRenewal([FromBody] ResPartnerQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                // The same query model as export-file, sent to a separate renewal export.
                var excelData =  await _cardManagerService.GetFilterRenewalExcel(applicationId ?? actor.ApplicationId, queryModel);
                var stream = excelData;
                stream.Close();
                var fileName = "The_ban_doc" + ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType(), fileName);
            });
            return result;
        }

        [HttpPost("filter-renewal-word")]
        public async Task<IActionResult> ExportRenewalWord([FromBody] ResPartnerQueryModel queryModel)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var excelData =  await _cardManagerService.GetFilterRenewalWord(applicationId ?? actor.ApplicationId, queryModel);
                var stream = excelData;
                stream.Close();
                var fileName = "The_ban_doc" + ExcelHelper.CreateSuffixFileName() +
                               ".docx";
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType(), fileName);
            });
            return result;
        }

        [HttpPost("import-file-reader-card")]
        public async Task<IActionResult> CreateReaderCard([FromQuery] ReaderCardFileRequestModel model)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                // Unlike import-file, the whole request model is passed, not just its File.
                var response = await _cardManagerService.ImportReaderCardFromExcelAsync(applicationId ?? actor.ApplicationId, model, actor);
                return response;
            });
            return result;
        }

        [HttpPost("export-file-excel-supplier")]
        public async Task<IActionResult> GetFileSupplier([FromBody] ResPartnerQueryModel model)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                // Suppliers are filtered with the same ResPartnerQueryModel used for reader cards.
                var excelData =  await _cardManagerService.GetSupplierExcelAsync(applicationId ?? actor.ApplicationId,
                    model);
                var stream = excelData;
                stream.Close();
                var fileName = "Danh_sach_nha_cung_cap" + ExcelHelper.CreateSuffixFileName() +
                               ".xlsx";
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType(), fileName);
            });
            return result;
        }

        [HttpPost("export-file-word-supplier")]
        public async Task<IActionResult> GetFileWordSupplier([FromBody] ResPartnerQueryModel model)
        {
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var excelData =  await _cardManagerService.GetSupplierWordAsync(applicationId ?? actor.ApplicationId,
                    model);
                var stream = excelData;
                stream.Close();
                // The Word export shares the supplier Excel prefix; only the extension differs.
                var fileName = "Danh_sach_nha_cung_cap" + ExcelHelper.CreateSuffixFileName() +
                               ".docx";
                return File(
                    stream.ToArray(),
                    AddHeaderAndBuildContentType(), fileName);
            });
            return result;
        }



        [HttpPost("filter")]
        [ProducesResponseType(typeof(ResponsePagination<ResPartnerViewModel>), 200)]
        public async Task<IActionResult> GetAll([FromBody] ResPartnerQueryModel queryModel, [FromQuery] int? startCode, [FromQuery] int? endCode)
        {
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                // The service result is returned as data, not as a file, so no content-type helper
                // is called.
                var resPartners = await _cardManagerService.GetManyReaderCardsByCodes(applicationId ?? user.ApplicationId, queryModel,startCode,endCode);
                return resPartners;
            });
            return result;
        }
    }
}
