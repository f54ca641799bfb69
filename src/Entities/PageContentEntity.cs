using GALREVAN.Framework.Entities;
using GALREVAN.WidgetMng.Entities.Interfaces;
using GALREVAN.WidgetMng.Models.Interfaces;
using GALREVAN.WidgetMng.Models.PagesModels;

namespace GALREVAN.WidgetMng.Entities
{
    public class PageContentEntity : BaseTrackingEntity, IPageLayout, IPublishInfo
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Uri { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Owners { get; set; }
        public string SeoUri { get; set; }
        public string SeoTitle { get; set; }
        public string SeoDescription { get; set; }
        public string SeoKeywords { get; set; }
        public bool? IsPublish { get; set; }
        public int? Order { get; set; }
        public Guid? PageTemplateId { get; set; }
        public PageContentType PageContentTypeObj { get; set; }
        public string ImageUrl { get; set; }
        public Guid LayoutId { get; set; }
        public string LayoutCode { get; set; }
        public string LayoutName { get; set; }
        public string LayoutPath { get; set; }
        public string LayoutContent { get; set; }
        public List<string> LayoutPanes { get; set; }
        public List<PageModuleInfo> PageModulesInfo { get; set; }
        public object LabelsObjs { get; set; }
        public object MetadataContentObj { get; set; }
        public object ACLObject { get; set; }
        public DateTime? PublishOnDate { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
        public bool IsBasePage { get; set; }
        public string InheritFromPageId { get; set; }
        public string InheritFromPageCode { get; set; }
        public bool IsDeleted { get; set; }
    }
}
