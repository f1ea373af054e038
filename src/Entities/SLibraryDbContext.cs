/*
 * Entity Framework context whose one set exposes the monthly library statistic rows read and
 * written by the statistic service.
 */
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.Entities;

public class SLibraryDbContext : DbContext
{
    public SLibraryDbContext(DbContextOptions<SLibraryDbContext> options) : base(options) { }

    public DbSet<EtlLibraryStatistic> EtlLibraryStatistics => Set<EtlLibraryStatistic>();
}
