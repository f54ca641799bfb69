using GALREVAN.Framework.Entities;

namespace GALREVAN.WidgetMng.Entities
{
    public class ModuleContentEntity : BaseTrackingEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string Description { get; set; }
        public Guid ModuleId { get; set; }
        public string ModuleCode { get; set; }
        public string ModuleTitle { get; set; }
        public bool? IsPublish { get; set; }
        public DateTime? PublishOnDate { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
        public object LabelsObjs { get; set; }
        public object MetadataContentObj { get; set; }
        public object ACLObject { get; set; }
        public bool IsDeleted { get; set; }
    }
}
