namespace GALREVAN.Framework.Common
{
    public static class QueryUtils
    {
        /// <summary>
        /// Trims each comma separated sort field and drops empty ones; null gives an empty string.
        /// </summary>
        public static string FormatSortInput(this string sort)
        {
            return string.Join(",", (sort ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        }
    }
}
