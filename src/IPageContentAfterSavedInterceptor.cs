using GALREVAN.Framework.Business;
using GALREVAN.WidgetMng.Entities;

namespace GALREVAN.WidgetMng.Business
{
    /// <summary>
    /// Runs after pages are saved, in ascending Order; a host registers its implementations.
    /// </summary>
    public interface IPageContentAfterSavedInterceptor
    {
        int Order { get; }

        /// <summary>
        /// old is null for a page that did not exist before the save.
        /// </summary>
        Task Intercept(Guid applicationId, PageContentEntity old, PageContentEntity saved, RequestUser actor);
    }
}
