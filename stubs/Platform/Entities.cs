// Stand-in for the maker's platform services: the rows they keep (nodes, orders, partners, categories, stock).
namespace GALREVAN.FileManagementService.Entities
{
    public class NodeEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid ApplicationId { get; set; }
        public Guid? ParentId { get; set; }
        public string Type { get; set; } = "";
        public string? Code { get; set; }
        public string? Name { get; set; }
        public Dictionary<string, string> Metadata { get; set; } = new();
        public DateTime CreatedOnDate { get; set; } = DateTime.Now;
        public Guid? CreatedByUserId { get; set; }
    }
}

namespace GALREVAN.OrderService.Entities
{
    public class OrderEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid ApplicationId { get; set; }
        public string? Code { get; set; }
        public Guid PartnerId { get; set; }
        public string Type { get; set; } = "borrow";
        public DateTime CreatedOnDate { get; set; } = DateTime.Now;
    }

    public class OrderLineItemEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid OrderId { get; set; }
        public Guid NodeId { get; set; }
        public DateTime BorrowDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? ReturnDate { get; set; }
    }

    public class OrderPaymentEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid ApplicationId { get; set; }
        public Guid PartnerId { get; set; }
        public Guid? OrderId { get; set; }
        public string Type { get; set; } = "";
        public decimal Amount { get; set; }
        public string? Reason { get; set; }
        public DateTime CreatedOnDate { get; set; } = DateTime.Now;
    }
}

namespace GALREVAN.ResContacts.Entities
{
    public class ResPartnerEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid ApplicationId { get; set; }
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string Type { get; set; } = "reader";
        public Guid? ReaderTypeId { get; set; }
        public Guid? CardTypeId { get; set; }
        public DateTime? CardIssueDate { get; set; }
        public DateTime? CardExpiryDate { get; set; }
        public DateTime? BirthDate { get; set; }
        public string? Gender { get; set; }
        public string? Phone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public string? AvatarPath { get; set; }
        public DateTime CreatedOnDate { get; set; } = DateTime.Now;
    }
}

namespace GALREVAN.BaseCategories.Entities
{
    public class BaseCategoryEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid ApplicationId { get; set; }
        public string GroupCode { get; set; } = "";
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public int Order { get; set; }
    }
}

namespace GALREVAN.SWarehouse.Entities
{
    public class StockMoveEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid ApplicationId { get; set; }
        public string? Code { get; set; }
        public string VoucherType { get; set; } = "";
        public DateTime Date { get; set; }
        public Guid? PartnerId { get; set; }
        public Guid? WarehouseId { get; set; }
        public string? Note { get; set; }
        public Guid? CreatedByUserId { get; set; }
    }

    public class StockMoveLineEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid StockMoveId { get; set; }
        public Guid NodeId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
    }
}
