namespace GALREVAN.WidgetMng.Models.Interfaces
{
    /// <summary>
    /// Whether and when an item is published; on a query model, the values to filter on.
    /// </summary>
    public interface IPublishInfo
    {
        bool? IsPublish { get; }
        DateTime? PublishStartDate { get; }
        DateTime? PublishEndDate { get; }
    }
}
