/*
 * Exports the document-usage statistics from ILibraryStatisticService as an Excel table, with one
 * numbered row per document type holding its document count and loan count.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report;

public interface IReaderDocumentUsageService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSuDungTaiLieuQueryModel queryModel);
}

public class ReaderDocumentUsageService : IReaderDocumentUsageService
{
    private readonly ILibraryStatisticService _statistic;

    public ReaderDocumentUsageService(ILibraryStatisticService statistic)
    {
        _statistic = statistic;
    }

    public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSuDungTaiLieuQueryModel queryModel)
    {
        // Filtering by the query model is left to the statistic service, and rows are written in
        // the order they are received.
        var rows = (await _statistic.GetListThongKeSuDungTaiLieu(applicationId, queryModel)).Data;
        // STT is the Select index plus one, so the first row is numbered 1.
        return ExcelHelper.WriteExcelTable("Báo cáo tình hình sử dụng tài liệu", ["STT", "Mã loại tài liệu", "Loại tài liệu", "Số tài liệu", "Số lượt mượn"],
            rows.Select((r, i) => new object?[] { i + 1, r.Code, r.Name, r.DocumentCount, r.LoanCount }));
    }
}
