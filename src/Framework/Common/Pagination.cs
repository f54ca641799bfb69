namespace GALREVAN.Framework.Common
{
    /// <summary>
    /// One page of a query's results, with the counts of the whole query.
    /// </summary>
    public class Pagination<T>
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
        public int NumberOfRecords { get; set; }
        public IEnumerable<T> Content { get; set; }
    }
}
