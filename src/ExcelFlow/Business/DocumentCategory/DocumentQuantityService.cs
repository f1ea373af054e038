/*
 * Writes the document statistics sheet. Each row of the statistic service's Data becomes a
 * numbered row of category code, name, document count and copy count, kept in the service's order.
 */
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;

public interface IDocumentQuantityService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTaiLieuQueryModel queryModel);
}

public class DocumentQuantityService(ILibraryStatisticService statistic) : IDocumentQuantityService
{
    public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTaiLieuQueryModel queryModel) =>
        DocumentExportService.Table("Thống kê tài liệu", "Mã loại|Loại tài liệu|Số tài liệu|Số bản", (await statistic.GetListThongKeTaiLieu(applicationId, queryModel)).Data,
            r => new object?[] { r.Code, r.Name, r.DocumentCount, r.CopyCount });
}
