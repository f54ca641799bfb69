namespace GALREVAN.WidgetMng.Models
{
    public class LayoutRequestModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public List<string> Panes { get; set; }
        public string LayoutPath { get; set; }
        public string ImageUrl { get; set; }
        public int Order { get; set; }
        public object LabelsObjs { get; set; }
        public object MetadataContentObj { get; set; }
    }

    public class LayoutResponseModel : LayoutRequestModel
    {
    }

    public class LayoutPatchUpdateRequestModel
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public List<string> Panes { get; set; }
        public string LayoutPath { get; set; }
        public string ImageUrl { get; set; }
        public int? Order { get; set; }
        public object LabelsObjs { get; set; }
        public object MetadataContentObj { get; set; }
    }
}
