/*
 * Query models for list calls: a base class with paging, sort, id and search values, and
 * subclasses per kind, two of which add a Name filter.
 */
namespace GALREVAN.WidgetMng.Models
{
    /// <summary>
    /// Paging, sort and search values that every list query takes.
    /// </summary>
    public class QueryModel
    {
        /// <summary>
        /// Nullable so repositories can fill defaults; the page and template repositories use page
        /// 1 of 20.
        /// </summary>
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        public string Sort { get; set; }
        public Guid? Id { get; set; }
        public List<Guid> ListId { get; set; }
        public List<string> ListTextSearch { get; set; }
        public string FullTextSearch { get; set; }
    }

    /// <summary>
    /// Adds nothing to the base fields.
    /// </summary>
    public class LayoutQueryModel : QueryModel
    {
    }

    public class ModuleDefinitionQueryModel : QueryModel
    {
        public string Name { get; set; }
    }

    public class ModuleContentQueryModel : QueryModel
    {
        public string Name { get; set; }
    }
}
