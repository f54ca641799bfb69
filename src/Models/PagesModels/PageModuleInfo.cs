/*
 * Holds the data of a module placed on a page or page template. IPageModuleInfo exposes only its
 * ids, module code and title, read-only. PageModuleInfo carries the full record: placement,
 * container and component settings, content and publish state. Through IPublishInfo it also fits
 * the generic publish filter in BuildPublishInfoQuery. PageModuleRequestModel carries only the
 * editable values, with no ids or codes.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.WidgetMng.Models.Interfaces;

namespace GALREVAN.WidgetMng.Models.PagesModels
{
    /// <summary>
    /// PageModuleInfo meets this read-only view with its settable properties, so code holding the
    /// interface cannot change a placement through it.
    /// </summary>
    public interface IPageModuleInfo
    {
        Guid Id { get; }
        Guid PageId { get; }
        Guid ModuleId { get; }
        string ModuleCode { get; }
        string Title { get; }
    }

    /// <summary>
    /// A module placed on a page or a page template.
    /// </summary>
    public class PageModuleInfo : BaseTrackingEntity, IPageModuleInfo, IPublishInfo
    {
        public Guid Id { get; set; }
        public Guid PageId { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public Guid ModuleId { get; set; }
        public string ModuleCode { get; set; }
        /// <summary>
        /// Nullable, so a placement need not refer to any stored module content.
        /// </summary>
        public Guid? ModuleContentReferenceId { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string Content { get; set; }
        public string BinaryUrl { get; set; }
        public string ContainerKey { get; set; }
        public string ContainerPath { get; set; }
        public string ContainerSrc { get; set; }
        public string ComponentKey { get; set; }
        public string ComponentPath { get; set; }
        public string ComponentSrc { get; set; }
        /// <summary>
        /// Position, size and order are plain ints, so an unset value is 0 rather than missing.
        /// </summary>
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public string Pane { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// These three fields satisfy IPublishInfo. In BuildPublishInfoQuery a null start or end
        /// date passes the date filters, but a null IsPublish is dropped whenever the query sets
        /// IsPublish.
        /// </summary>
        public bool? IsPublish { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
        /// <summary>
        /// Typed as object, so nothing here constrains the shape of the metadata.
        /// </summary>
        public object MetadataContentObj { get; set; }
    }

    /// <summary>
    /// The new values of a template's module.
    /// </summary>
    public class PageModuleRequestModel
    {
        /// <summary>
        /// Has no ids, codes, Content, BinaryUrl or publish dates, so the module being changed must
        /// be identified outside this model.
        /// </summary>
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string ContainerKey { get; set; }
        public string ContainerPath { get; set; }
        public string ContainerSrc { get; set; }
        public string ComponentKey { get; set; }
        public string ComponentPath { get; set; }
        public string ComponentSrc { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public string Pane { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Order { get; set; }
        public bool? IsPublish { get; set; }
        public object MetadataContentObj { get; set; }
    }
}
