/*
 * Writes the most-borrowed sheet by passing the loan statistic for the query straight to the
 * shared document table, so its columns come from DocumentTable and its order from the service.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.ExtendBusiness;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IMostBorrowedService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel);
}

public class MostBorrowedService(ILibraryStatisticService statistic) : IMostBorrowedService
{
    public async Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel) =>
        DocumentExportService.DocumentTable("Báo cáo sách mượn nhiều nhất", (await statistic.GetListThongKeLuotMuonTaiLieu(applicationId, queryModel)).Data);
}
