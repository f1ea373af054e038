/*
 * Configures and starts the web host: controllers with API versioning, Hangfire with in-memory job
 * storage and an in-process server, two SQLite contexts read from the 'SLibrary' and 'Platform'
 * connection strings, and the program's services, mostly one instance per request scope. Before
 * serving requests, it makes sure both databases and their schemas exist, then maps the
 * controllers and runs until shutdown.
 */
using GALREVAN.BaseCategory.Business;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Platform;
using GALREVAN.SLibrary.Business;
using GALREVAN.SLibrary.Entities;
using GALREVAN.SLibrary.ExcelFlow.Business.Cataloging;
using GALREVAN.SLibrary.ExcelFlow.Business.Circulate;
using GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;
using GALREVAN.SLibrary.ExcelFlow.Business.Report;
using GALREVAN.SLibrary.ExcelFlow.Business.Stock;
using GALREVAN.SLibrary.ExcelFlow.Business.TrackingLog;
using GALREVAN.SLibrary.ExcelFlow.Business;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.CategoryManagement;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Contract;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.FileNetRecord;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Marc;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SearchService.Business;
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);

// A missing string parameter binds as null, as the controllers expect, rather than being required.
builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
// Requests that name no API version are handled as version 1.0.
builder.Services.AddApiVersioning(options =>
{
    options.DefaultApiVersion = new ApiVersion(1, 0);
    options.AssumeDefaultVersionWhenUnspecified = true;
});
// In-memory storage keeps queued and scheduled jobs only while the process lives; they are lost on
// restart.
builder.Services.AddHangfire(configuration => configuration.UseInMemoryStorage());
// Jobs run on a server hosted inside this same process.
builder.Services.AddHangfireServer();

// The connection string is read from configuration each time a context is created; both contexts
// are scoped, one per request.
builder.Services.AddDbContext<SLibraryDbContext>((provider, options) =>
    options.UseSqlite(provider.GetRequiredService<IConfiguration>().GetConnectionString("SLibrary")));
builder.Services.AddDbContext<PlatformDbContext>((provider, options) =>
    options.UseSqlite(provider.GetRequiredService<IConfiguration>().GetConnectionString("Platform")));

// Stand-ins for the maker's framework and platform services.
builder.Services.AddSingleton<IHttpRequestHelper, HttpRequestHelper>();
builder.Services.AddScoped<IBaseCategoryService, BaseCategoryService>();
builder.Services.AddScoped<ISearchDocumentService, SearchDocumentService>();

// The program's own services.
builder.Services.AddScoped<IEtlLibraryStatisticService, EtlLibraryStatisticService>();
// ExportStockService is registered again for IExportWarehouseService; separate registrations give
// each interface its own instance within a scope.
builder.Services.AddScoped<IExportStockService, ExportStockService>();
builder.Services.AddScoped<IInventoryExportService, InventoryExportService>();
builder.Services.AddScoped<ILibraryMarcFactory, LibraryMarcFactory>();
builder.Services.AddScoped<IBringExpiredBookService, BringExpiredBookService>();
builder.Services.AddScoped<IBorrowTicketService, BorrowTicketService>();
builder.Services.AddScoped<IBorrowExcelService, BorrowExcelService>();
builder.Services.AddScoped<IImportFileNetRecordService, ImportFileNetRecordService>();
builder.Services.AddScoped<IAdditionalManagementService, AdditionalManagementService>();
// Scoped like the contexts, so this service and the PlatformDbContext it receives share one
// request's lifetime.
builder.Services.AddScoped<ILibraryStatisticService, LibraryStatisticService>();
builder.Services.AddScoped<IReaderCardService, ReaderCardService>();
builder.Services.AddScoped<ICatalogingReportService, CatalogingReportService>();
builder.Services.AddScoped<ICatalogingExportService, CatalogingExportService>();
builder.Services.AddScoped<IReaderBorrowDocumentService, ReaderBorrowDocumentService>();
builder.Services.AddScoped<IReaderViolationService, ReaderViolationService>();
builder.Services.AddScoped<IReaderDepositOrFineService, ReaderDepositOrFineService>();
builder.Services.AddScoped<IReaderQuantityUserService, ReaderQuantityUserService>();
builder.Services.AddScoped<IReaderDocumentUsageService, ReaderDocumentUsageService>();
builder.Services.AddScoped<IReaderInformationServedService, ReaderInformationServedService>();
builder.Services.AddScoped<IReaderMostBorrowService, ReaderMostBorrowService>();
builder.Services.AddScoped<IReaderNotCirculateService, ReaderNotCirculateService>();
builder.Services.AddScoped<IExportWarehouseService, ExportStockService>();
builder.Services.AddScoped<IDocumentCategoryService, DocumentCategoryService>();
builder.Services.AddScoped<IDocumentAuthorService, DocumentAuthorService>();
builder.Services.AddScoped<IBorrowStatusService, BorrowStatusService>();
builder.Services.AddScoped<IMostBorrowedService, MostBorrowedService>();
builder.Services.AddScoped<IDocumentExportService, DocumentExportService>();
builder.Services.AddScoped<IDocumentQuantityService, DocumentQuantityService>();
builder.Services.AddScoped<IMostReadBookByArchiveTypeService, MostReadBookByArchiveTypeService>();
builder.Services.AddScoped<ICategoryManagementService, CategoryManagementService>();
builder.Services.AddScoped<ILibraryReportService, LibraryReportService>();
// LibraryReportService likewise backs two interfaces, each resolved as a separate scoped instance.
builder.Services.AddScoped<ILibraryContract, LibraryReportService>();
builder.Services.AddScoped<ITrackingLogService, TrackingLogService>();

var app = builder.Build();

// The contexts are scoped, so a temporary scope is created to resolve them at startup and disposed
// afterwards.
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the database and schema only when the database does not exist; it does
    // not update an existing schema or apply migrations.
    scope.ServiceProvider.GetRequiredService<SLibraryDbContext>().Database.EnsureCreated();
    scope.ServiceProvider.GetRequiredService<PlatformDbContext>().Database.EnsureCreated();
}

app.MapControllers();
// Blocks until the host shuts down.
app.Run();

public partial class Program
{
}
