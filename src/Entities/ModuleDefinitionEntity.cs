using GALREVAN.Framework.Entities;

namespace GALREVAN.WidgetMng.Entities
{
    public class ModuleDefinitionEntity : BaseTrackingEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string BinaryUrl { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public string Content { get; set; }
        public string ComponentKey { get; set; }
        public string ComponentPath { get; set; }
        public string ComponentSrc { get; set; }
        public object LabelsObjs { get; set; }
        public object MetadataContentObj { get; set; }
        public string MetaContentType { get; set; }
        public object ACLObject { get; set; }
        public bool IsDeleted { get; set; }
    }
}
