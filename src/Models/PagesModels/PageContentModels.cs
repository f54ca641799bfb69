using GALREVAN.WidgetMng.Entities.Interfaces;
using GALREVAN.WidgetMng.Models.Interfaces;

namespace GALREVAN.WidgetMng.Models.PagesModels
{
    public enum PageContentType
    {
        Page,
        Link
    }

    public class PageContentQueryModel : QueryModel, IPublishInfo
    {
        public bool? IsPublish { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
    }

    public class PageContentTemplateQueryModel : QueryModel
    {
    }

    /// <summary>
    /// The layout of a page or a template.
    /// </summary>
    public class BasePageContentLayoutModel : IPageLayout
    {
        public Guid Id { get; set; }
        public Guid LayoutId { get; set; }
        public string LayoutCode { get; set; }
        public string LayoutName { get; set; }
        public string LayoutPath { get; set; }
        public string LayoutContent { get; set; }
        public List<string> LayoutPanes { get; set; }
    }

    /// <summary>
    /// What a page and a page template share.
    /// </summary>
    public class BasePageContentResponseModel : BasePageContentLayoutModel
    {
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? Order { get; set; }
        public string ImageUrl { get; set; }
        public PageContentType? PageContentTypeObj { get; set; }
        public List<PageModuleInfo> PageModulesInfo { get; set; }
        public object LabelsObjs { get; set; }
        public object MetadataContentObj { get; set; }
        public object ACLObject { get; set; }
    }

    public class PageContentTemplateResponseModel : BasePageContentResponseModel
    {
        public string Type { get; set; }
        public Guid? ParentId { get; set; }
    }

    public class PageContentTemplateRequestModel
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
    }

    public class PageContentResponseModel : BasePageContentResponseModel
    {
        public string Uri { get; set; }
        public string Owners { get; set; }
        public string SeoUri { get; set; }
        public string SeoTitle { get; set; }
        public string SeoDescription { get; set; }
        public string SeoKeywords { get; set; }
        public bool? IsPublish { get; set; }
        public Guid? PageTemplateId { get; set; }
        public DateTime? PublishOnDate { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
        public bool IsBasePage { get; set; }
        public string InheritFromPageId { get; set; }
        public string InheritFromPageCode { get; set; }
    }

    public class PageContentRequestModel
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
    }

    /// <summary>
    /// The fields to change on a page; null, blank and an empty layout id leave a field as it is.
    /// </summary>
    public class PageContentPatchUpdateRequestModel
    {
        public Guid Id { get; set; }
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
        public PageContentType? PageContentTypeObj { get; set; }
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
        public DateTime? PublishOnDate { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
        public bool? IsBasePage { get; set; }
        public string InheritFromPageId { get; set; }
        public string InheritFromPageCode { get; set; }
    }
}
