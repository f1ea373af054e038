// Stand-in for the maker's order service: the query models of loans, orders and payments.
namespace GALREVAN.OrderService.Business;

public class OrderLineItemQueryModel
{
    public string? TextSearch { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public Guid? PartnerId { get; set; }
}

public class BaseOrderQueryModel
{
    public string? TextSearch { get; set; }
    public string? Type { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public Guid? PartnerId { get; set; }
}

public class OrderPaymentQueryModel
{
    public string? TextSearch { get; set; }
    public string? Type { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public Guid? PartnerId { get; set; }
}
