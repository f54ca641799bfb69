using GALREVAN.WidgetMng.Models.Interfaces;

namespace GALREVAN.WidgetMng.Models.Navigation
{
    public class PortalNavigationQueryModel : QueryModel, IPublishInfo
    {
        public string Type { get; set; }
        public Guid? ParentId { get; set; }
        public bool? IsPublish { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
    }
}
