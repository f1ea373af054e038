using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho;

namespace GALREVAN.SLibrary.ExtendBusiness;

public interface ILibraryStatisticService
{
    Task<ResponseList<ThongKeSachMuonVaDocNhieuNhatResponseModel>> GetListThongKeSachMuonVaDocNhieuNhat(Guid applicationId, ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel);
    Task<ResponseList<ThongKeSoGiaoNhanHoSoTaiLieuResponseModel>> GetListThongKeSoGiaoNhanHoSoTaiLieu(Guid applicationId, ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel);
    Task<ResponseList<ThongKeTongSoDKCBDangChoMuonResponseModel>> GetListThongKeTongSoDKCBDangChoMuon(Guid applicationId, ThongKeTongSoDKCBDangChoMuonQueryModel queryModel);
    Task<ResponseList<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>> GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat(Guid applicationId);
    Task<ResponseList<ThongKeSoLuongDocGiaCapTheResponseModel>> GetListThongKeSoLuongDocGiaCapThe(Guid applicationId, ThongKeSoLuongDocGiaCapTheQueryModel queryModel);
    Task<ResponseList<ThongKeTienCocPhatResponseModel>> GetListThongKeTienCocPhat(Guid applicationId, ThongKeTienCocPhatQueryModel queryModel);
    Task<ResponseList<ThongKeTheoLoaiTheResponseModel>> GetListThongKeTheoLoaiThe(Guid applicationId, ThongKeTheoLoaiTheQueryModel queryModel);
    Task<ResponseList<ThongKeBanDocKhongLuuThongResponseModel>> GetListThongKeBanDocKhongLuuThong(Guid applicationId);
    Task<ResponseList<ThongKeGhiMuonResponseModel>> GetListThongKeGhiMuon(Guid applicationId);
    Task<ResponseList<ThongKeTinhHinhPhucVuResponseModel>> GetListThongKeTinhHinhPhucVu(Guid applicationId, ThongKeTinhHinhPhucVuQueryModel queryModel);
    Task<ResponseList<ThongKeSuDungTaiLieuResponseModel>> GetListThongKeSuDungTaiLieu(Guid applicationId, ThongKeSuDungTaiLieuQueryModel queryModel);
    Task<ResponseList<ThongKeTaiLieuESResponseModel>> GetListThongKeTaiLieu(Guid applicationId, ThongKeTaiLieuQueryModel queryModel);
    Task<ResponseList<DKCBTheoKhoResponseModel>> GetListThongKeDBCKTheoKho(Guid applicationId, DKCBTheoKhoQueryModel queryModel);
    Task<ResponseList<DKCBDanhMucSoResponseModel>> GetListThongKeDBCKDanhMucSo(Guid applicationId, DKCBDanhMucSoQueryModel queryModel);
    Task<ResponseList<ThongKeTaiLieuKhongLuuThongResponseModel>> GetListThongKeTaiLieuKhongLuuThong(Guid applicationId, ThongKeTaiLieuKhongLuuThongQueryModel queryModel);
    Task<ResponseList<ThongKeLuotMuonTaiLieuResponseModel>> GetListThongKeLuotMuonTaiLieu(Guid applicationId, OrderLineItemQueryModel queryModel);
}
