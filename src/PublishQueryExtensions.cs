using GALREVAN.WidgetMng.Models.Interfaces;

namespace GALREVAN.WidgetMng.Business
{
    public static class PublishQueryExtensions
    {
        /// <summary>
        /// Keeps the items whose publish state is the query's IsPublish, that have started by the
        /// query's PublishStartDate and not yet ended at its PublishEndDate. A value the query leaves
        /// null filters nothing, and so does an item's null date.
        /// </summary>
        public static IQueryable<T> BuildPublishInfoQuery<T>(IPublishInfo queryModel, IQueryable<T> query) where T : IPublishInfo
        {
            var isPublish = queryModel.IsPublish;
            var startDate = queryModel.PublishStartDate;
            var endDate = queryModel.PublishEndDate;
            if (isPublish.HasValue)
            {
                query = query.Where(x => x.IsPublish == isPublish);
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.PublishStartDate == null || x.PublishStartDate <= startDate);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.PublishEndDate == null || x.PublishEndDate >= endDate);
            }
            return query;
        }
    }
}
