// Stand-in for the maker's platform services: their data, kept in one SQLite file.
using System.Text.Json;
using GALREVAN.BaseCategories.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.ResContacts.Entities;
using GALREVAN.SWarehouse.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace GALREVAN.Platform;

public class PlatformDbContext : DbContext
{
    public PlatformDbContext(DbContextOptions<PlatformDbContext> options) : base(options) { }

    public DbSet<NodeEntity> Nodes => Set<NodeEntity>();
    public DbSet<OrderEntity> Orders => Set<OrderEntity>();
    public DbSet<OrderLineItemEntity> OrderLineItems => Set<OrderLineItemEntity>();
    public DbSet<OrderPaymentEntity> OrderPayments => Set<OrderPaymentEntity>();
    public DbSet<ResPartnerEntity> ResPartners => Set<ResPartnerEntity>();
    public DbSet<BaseCategoryEntity> BaseCategories => Set<BaseCategoryEntity>();
    public DbSet<StockMoveEntity> StockMoves => Set<StockMoveEntity>();
    public DbSet<StockMoveLineEntity> StockMoveLines => Set<StockMoveLineEntity>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<NodeEntity>().Property(n => n.Metadata).HasConversion(
            m => JsonSerializer.Serialize(m, (JsonSerializerOptions?)null),
            s => JsonSerializer.Deserialize<Dictionary<string, string>>(s, (JsonSerializerOptions?)null) ?? new(),
            new ValueComparer<Dictionary<string, string>>(
                (a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions?)null) == JsonSerializer.Serialize(b, (JsonSerializerOptions?)null),
                m => JsonSerializer.Serialize(m, (JsonSerializerOptions?)null).GetHashCode(),
                m => new Dictionary<string, string>(m)));
    }
}
