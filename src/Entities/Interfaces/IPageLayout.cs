namespace GALREVAN.WidgetMng.Entities.Interfaces
{
    /// <summary>
    /// The layout that a page or a page template uses.
    /// </summary>
    public interface IPageLayout
    {
        Guid LayoutId { get; set; }
        string LayoutCode { get; set; }
        string LayoutName { get; set; }
        string LayoutPath { get; set; }
        string LayoutContent { get; set; }
        List<string> LayoutPanes { get; set; }
    }
}
