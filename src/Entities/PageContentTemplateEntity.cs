using GALREVAN.Framework.Entities;
using GALREVAN.WidgetMng.Models.PagesModels;

namespace GALREVAN.WidgetMng.Entities
{
    public class PageContentTemplateEntity : BaseTrackingEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? Order { get; set; }
        public string Type { get; set; }
        public Guid LayoutId { get; set; }
        public string LayoutContent { get; set; }
        public string ImageUrl { get; set; }
        public Guid? ParentId { get; set; }
        public PageContentType? PageContentTypeObj { get; set; }
        public List<PageModuleInfo> PageModulesInfo { get; set; }
        public object LabelsObjs { get; set; }
        public object MetadataContentObj { get; set; }
        public object ACLObject { get; set; }
        public bool IsDeleted { get; set; }
    }
}
