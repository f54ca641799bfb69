namespace GALREVAN.WidgetMng.Db.Configs
{
    /// <summary>
    /// Bound from the WidgetMngDbSettings section of the host's configuration.
    /// </summary>
    public class WidgetMngDbSettings
    {
        public string ConnectionString { get; set; }
    }
}
