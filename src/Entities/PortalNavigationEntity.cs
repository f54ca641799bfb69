using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;
using GALREVAN.WidgetMng.Models.Interfaces;
using Newtonsoft.Json;

namespace GALREVAN.WidgetMng.Entities
{
    /// <summary>
    /// A portal navigation entry. LinkType and LabelsObjsJson are the stored JSON text; LinkTypeObj
    /// and LabelsObjs are their typed views.
    /// </summary>
    public class PortalNavigationEntity : BaseTrackingEntity, IPublishInfo
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string ObjectType { get; set; }
        public Guid? ObjectId { get; set; }
        public Guid? ParentId { get; set; }
        public string LinkType { get; set; }
        public string UrlPath { get; set; }
        public string IconClass { get; set; }
        public string IconColor { get; set; }
        public int Order { get; set; }
        public string LabelsObjsJson { get; set; }
        public bool? IsPublish { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
        public bool HasChild { get; set; }

        [NotMapped, JsonIgnore]
        public object LinkTypeObj
        {
            get => LinkType == null ? null : JsonConvert.DeserializeObject(LinkType);
            set => LinkType = value == null ? null : JsonConvert.SerializeObject(value);
        }

        [NotMapped, JsonIgnore]
        public object LabelsObjs
        {
            get => LabelsObjsJson == null ? null : JsonConvert.DeserializeObject(LabelsObjsJson);
            set => LabelsObjsJson = value == null ? null : JsonConvert.SerializeObject(value);
        }
    }
}
