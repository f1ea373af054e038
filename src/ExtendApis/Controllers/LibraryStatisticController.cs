/*
 * Exposes library statistics as POST endpoints, each forwarding to one method of the injected
 * statistic service. Every action does its work in a callback passed to the inherited
 * ExecuteFunction, which supplies the caller (actor) and an optional applicationId. The callback
 * picks the application scope, calls the service with it and any posted query model, and returns
 * the service result, from which ExecuteFunction produces the action result. The only state is the
 * service reference set in the constructor, and no action relies on another being called first.
 */
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho;

namespace GALREVAN.SLibrary.ExtendApis.Controllers
{
	/// <summary>
	/// The version sits in the path, so with ApiVersion 1.0 a request reaches, for example,
	/// v1.0/statistic/thong-ke-ghi-muon; [ApiController] also turns on automatic model validation
	/// and binding-source inference for the actions below.
	/// </summary>
	[ApiController]
	[ApiVersion("1.0")]
	[Route("v{api-version:apiVersion}/statistic")]
	public class LibraryStatisticController : ApiControllerBase
	{
		/// <summary>
		/// Shared by every action; assigned only in the constructor and never replaced, so all
		/// requests handled by this controller instance use the same service.
		/// </summary>
		private readonly ILibraryStatisticService _libraryStatisticService;

		/// <summary>
		/// The request helper and logger go straight to ApiControllerBase; this class keeps only
		/// the statistic service.
		/// </summary>
		public LibraryStatisticController(
			ILibraryStatisticService libraryStatisticService,
			IHttpRequestHelper httpRequestHelper,
			ILogger<LibraryStatisticController> logger) : base(httpRequestHelper, logger)
		{
			_libraryStatisticService = libraryStatisticService;
		}

		/// <summary>
		/// Query-model actions bind the whole JSON body into the model and pass it on unchanged;
		/// any filtering it carries is applied by the service, not here.
		/// </summary>
		[HttpPost("thong-ke-sach-muon-va-doc-nhieu-nhat")]
		[ProducesResponseType(typeof(ResponseList<ThongKeSachMuonVaDocNhieuNhatResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeSachMuonVaDocNhieuNhat([FromBody] ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel)
		{
			// The lambda's two arguments come from ExecuteFunction, and result is the
			// IActionResult it builds from what the lambda returns, so the action only hands it
			// back.
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				// An explicit applicationId wins; only when it is null does the caller's own
				// ApplicationId decide the scope, e.g. applicationId null and actor.ApplicationId
				// A gives A.
				var _applicationId = applicationId ?? actor.ApplicationId;
				// The resolved id is always the first argument, so every service call in this
				// class gets the same scoping choice.
				var responses = await _libraryStatisticService.GetListThongKeSachMuonVaDocNhieuNhat(_applicationId, queryModel);
				return responses;
			});
			return result;
		}

		/// <summary>
		/// Same flow as the action above, with its own query model and service method.
		/// </summary>
		[HttpPost("thong-ke-so-giao-nhan-ho-so-tai-lieu")]
		[ProducesResponseType(typeof(ResponseList<ThongKeSoGiaoNhanHoSoTaiLieuResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeSoGiaoNhanHoSoTaiLieu([FromBody] ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeSoGiaoNhanHoSoTaiLieu(_applicationId, queryModel);
				return responses;
			});
			return result;
		}

		[HttpPost("thong-ke-tong-so-dkcb-dang-cho-muon")]
		[ProducesResponseType(typeof(ResponseList<ThongKeTongSoDKCBDangChoMuonResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeTongSoDKCBDangChoMuon([FromBody] ThongKeTongSoDKCBDangChoMuonQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeTongSoDKCBDangChoMuon(_applicationId, queryModel);
				return responses;
			});
			return result;
		}

		/// <summary>
		/// Takes no body: the service is called with the application id alone, so a request to this
		/// route carries no filters.
		/// </summary>
		[HttpPost("thong-ke-danh-sach-tai-lieu-luu-thong-nhieu-nhat")]
		[ProducesResponseType(typeof(ResponseList<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllBaoCaoDanhSachTaiLieuLuuThongNhieuNhat()
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat(_applicationId);
				return responses;
			});
			return result;
		}

		/// <summary>
		/// Body-bound model, resolved application id, service result returned unchanged; any
		/// card-count logic lives in the service.
		/// </summary>
		[HttpPost("thong-ke-so-luong-doc-gia-cap-the")]
		[ProducesResponseType(typeof(ResponseList<ThongKeSoLuongDocGiaCapTheResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeSoLuongDocGiaCapThe([FromBody] ThongKeSoLuongDocGiaCapTheQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeSoLuongDocGiaCapThe(_applicationId, queryModel);
				return responses;
			});
			return result;
		}

		[HttpPost("thong-ke-tien-coc-phat")]
		[ProducesResponseType(typeof(ResponseList<ThongKeTienCocPhatResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeTienCocPhat([FromBody] ThongKeTienCocPhatQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeTienCocPhat(_applicationId, queryModel);
				return responses;
			});
			return result;
		}

		/// <summary>
		/// Its method name is reused by the thong-ke-tinh-hinh-phuc-vu action; the two are told
		/// apart by route and parameter type.
		/// </summary>
		[HttpPost("thong-ke-theo-loai-the")]
		[ProducesResponseType(typeof(ResponseList<ThongKeTheoLoaiTheResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeTheoLoaiThe([FromBody] ThongKeTheoLoaiTheQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeTheoLoaiThe(_applicationId, queryModel);
				return responses;
			});
			return result;
		}

		/// <summary>
		/// Like the other parameterless actions, the only input the service receives is the
		/// application id.
		/// </summary>
		[HttpPost("thong-ke-ban-doc-khong-luu-thong")]
		[ProducesResponseType(typeof(ResponseList<ThongKeBanDocKhongLuuThongResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeBanDocKhongLuuThong()
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeBanDocKhongLuuThong(_applicationId);
				return responses;
			});

			return result;
		}

		/// <summary>
		/// No query model here either, so every call for the same application id asks the service
		/// for the same statistic.
		/// </summary>
		[HttpPost("thong-ke-ghi-muon")]
		[ProducesResponseType(typeof(ResponseList<ThongKeGhiMuonResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeGhiMuon()
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeGhiMuon(_applicationId);
				return responses;
			});

			return result;
		}

		/// <summary>
		/// C# accepts this second GetAllThongKeTheoLoaiThe as an overload because its parameter
		/// type differs; attribute routing sends thong-ke-tinh-hinh-phuc-vu requests here and the
		/// call goes to GetListThongKeTinhHinhPhucVu.
		/// </summary>
		[HttpPost("thong-ke-tinh-hinh-phuc-vu")]
		[ProducesResponseType(typeof(ResponseList<ThongKeTinhHinhPhucVuResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeTheoLoaiThe([FromBody] ThongKeTinhHinhPhucVuQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeTinhHinhPhucVu(_applicationId, queryModel);
				return responses;
			});

			return result;
		}

		[HttpPost("thong-ke-su-dung-tai-lieu")]
		[ProducesResponseType(typeof(ResponseList<ThongKeSuDungTaiLieuResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeSuDungTaiLieu([FromBody] ThongKeSuDungTaiLieuQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeSuDungTaiLieu(_applicationId, queryModel);
				return responses;
			});

			return result;
		}

		/// <summary>
		/// ProducesResponseType only feeds API metadata, such as the documented
		/// ThongKeTaiLieuESResponseModel list; it does not check what the service actually returns.
		/// </summary>
		[HttpPost("thong-ke-tai-lieu")]
		[ProducesResponseType(typeof(ResponseList<ThongKeTaiLieuESResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllThongKeTaiLieu([FromBody] ThongKeTaiLieuQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeTaiLieu(_applicationId, queryModel);
				return responses;
			});

			return result;
		}

		/// <summary>
		/// Routed by dkcb-theo-kho; the service method it calls is GetListThongKeDBCKTheoKho.
		/// </summary>
		[HttpPost("dkcb-theo-kho")]
		[ProducesResponseType(typeof(ResponseList<DKCBTheoKhoResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllDBCKTheoKho([FromBody] DKCBTheoKhoQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeDBCKTheoKho(_applicationId, queryModel);
				return responses;
			});

			return result;
		}

		/// <summary>
		/// Overloads the previous action's method name with a different query model type; the
		/// route, not the method name, decides which one a request reaches.
		/// </summary>
		[HttpPost("dkcb-danh-muc-so")]
		[ProducesResponseType(typeof(ResponseList<DKCBDanhMucSoResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllDBCKTheoKho([FromBody] DKCBDanhMucSoQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeDBCKDanhMucSo(_applicationId, queryModel);
				return responses;
			});

			return result;
		}

		/// <summary>
		/// No source attribute here: under [ApiController] the binding source is inferred from the
		/// parameter type, so changing that type can change where the model is read from.
		/// </summary>
		[HttpPost("tai-lieu-khong-luu-thong")]
		[ProducesResponseType(typeof(ResponseList<ThongKeTaiLieuKhongLuuThongResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllTaiLieuKhongLuuThong(ThongKeTaiLieuKhongLuuThongQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeTaiLieuKhongLuuThong(_applicationId, queryModel);
				return responses;
			});

			return result;
		}

		/// <summary>
		/// The query model type comes from the OrderService.Business namespace rather than the
		/// statistic models, and is passed to the service unchanged together with the resolved
		/// application id.
		/// </summary>
		[HttpPost("luot-muon-tai-lieu")]
		[ProducesResponseType(typeof(ResponseList<ThongKeLuotMuonTaiLieuResponseModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllLuotMuonTaiLieu(OrderLineItemQueryModel queryModel)
		{
			var result = await ExecuteFunction(async (actor, applicationId) =>
			{
				var _applicationId = applicationId ?? actor.ApplicationId;
				var responses = await _libraryStatisticService.GetListThongKeLuotMuonTaiLieu(_applicationId, queryModel);
				return responses;
			});

			return result;
		}
	}
}
