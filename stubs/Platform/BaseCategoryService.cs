// Stand-in for the maker's base category service: categories by group, from the platform file.
using GALREVAN.BaseCategories.Entities;
using GALREVAN.BaseCategories.Models;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Platform;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseCategories.Models
{
    public class BaseCategoryQueryModel
    {
        public string? TextSearch { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 20;
    }
}

namespace GALREVAN.BaseCategory.Business
{
    public interface IBaseCategoryService
    {
        Task<ResponsePagination<BaseCategoryEntity>> GetAllAsync(Guid applicationId, string groupCode, BaseCategoryQueryModel queryModel);
        Task<BaseCategoryEntity?> FindAsync(Guid applicationId, string groupCode, Guid id);
    }

    public class BaseCategoryService : IBaseCategoryService
    {
        private readonly PlatformDbContext _db;

        public BaseCategoryService(PlatformDbContext db)
        {
            _db = db;
        }

        public async Task<ResponsePagination<BaseCategoryEntity>> GetAllAsync(Guid applicationId, string groupCode, BaseCategoryQueryModel queryModel)
        {
            var query = _db.BaseCategories.Where(c => c.ApplicationId == applicationId && c.GroupCode == groupCode);
            if (!string.IsNullOrWhiteSpace(queryModel.TextSearch))
            {
                var text = queryModel.TextSearch.Trim().ToLower();
                query = query.Where(c => c.Code.ToLower().Contains(text) || c.Name.ToLower().Contains(text));
            }
            var pageNumber = Math.Max(queryModel.PageNumber, 1);
            var pageSize = queryModel.PageSize > 0 ? queryModel.PageSize : 20;
            var total = await query.CountAsync();
            var rows = await query.OrderBy(c => c.Order).ThenBy(c => c.Code)
                .Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync();
            return new ResponsePagination<BaseCategoryEntity>(rows, pageNumber, pageSize, total);
        }

        public Task<BaseCategoryEntity?> FindAsync(Guid applicationId, string groupCode, Guid id) =>
            _db.BaseCategories.FirstOrDefaultAsync(c => c.ApplicationId == applicationId && c.GroupCode == groupCode && c.Id == id);
    }
}
