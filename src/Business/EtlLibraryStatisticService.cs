/*
 * Stores and reads monthly library figures, one row per application, month and year. SaveAsync
 * works as an upsert: it looks up the row for that key, adds a new one when none exists,
 * overwrites all six counters and saves. GetAsync returns one year's rows for an application, or a
 * single month when Month is above zero, ordered by month and wrapped as one page.
 */
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.SLibrary.Entities;
using GALREVAN.SLibrary.Entities.Model;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.Business;

public interface IEtlLibraryStatisticService
{
    Task<EtlLibraryStatistic> SaveAsync(Guid applicationId, ETLLibraryStatisticQueryModel model);
    Task<ResponsePagination<EtlLibraryStatistic>> GetAsync(Guid applicationId, ETLLibraryStatisticQueryModel queryModel);
}

public class EtlLibraryStatisticService : IEtlLibraryStatisticService
{
    private readonly SLibraryDbContext _db;

    public EtlLibraryStatisticService(SLibraryDbContext db)
    {
        _db = db;
    }

    public async Task<EtlLibraryStatistic> SaveAsync(Guid applicationId, ETLLibraryStatisticQueryModel model)
    {
        // The first matching row is updated, so saving the same month twice replaces its figures
        // rather than adding to them.
        var row = await _db.EtlLibraryStatistics.FirstOrDefaultAsync(s =>
            s.ApplicationId == applicationId && s.Month == model.Month && s.Year == model.Year);
        if (row == null)
        {
            row = new EtlLibraryStatistic { ApplicationId = applicationId, Month = model.Month, Year = model.Year };
            _db.EtlLibraryStatistics.Add(row);
        }
        row.TotalReaders = model.TotalReaders;
        row.NewReaders = model.NewReaders;
        row.TotalDocuments = model.TotalDocuments;
        row.NewDocuments = model.NewDocuments;
        row.TotalLoans = model.TotalLoans;
        row.TotalReturns = model.TotalReturns;
        await _db.SaveChangesAsync();
        return row;
    }

    public async Task<ResponsePagination<EtlLibraryStatistic>> GetAsync(Guid applicationId, ETLLibraryStatisticQueryModel queryModel)
    {
        var query = _db.EtlLibraryStatistics.Where(s => s.ApplicationId == applicationId && s.Year == queryModel.Year);
        // A Month of 0 or less reads the whole year; Month 3 keeps only the March rows.
        if (queryModel.Month > 0)
        {
            query = query.Where(s => s.Month == queryModel.Month);
        }
        var rows = await query.OrderBy(s => s.Month).ToListAsync();
        // No paging is applied: every matching row goes into one response, page 1, with the row
        // count passed for both later arguments.
        return new ResponsePagination<EtlLibraryStatistic>(rows, 1, rows.Count, rows.Count);
    }
}
