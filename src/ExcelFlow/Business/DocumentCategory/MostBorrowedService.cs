using GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.ExtendBusiness;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IMostBorrowedService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel);
}

/// <summary>The documents lent in the period, most lent first: the rows of the loan-count statistic.</summary>
public class MostBorrowedService : IMostBorrowedService
{
    private readonly ILibraryStatisticService _statistic;

    public MostBorrowedService(ILibraryStatisticService statistic)
    {
        _statistic = statistic;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel) =>
        DocumentExportService.DocumentTable("Báo cáo sách mượn nhiều nhất", (await _statistic.GetListThongKeLuotMuonTaiLieu(applicationId, queryModel)).Data);
}
