/*
 * Holds message keys for page content lookup and code checks, each equal to its own name, plus one
 * shared identifier string.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.WidgetMng.Business
{
    public static class PageContentConstants
    {
        public const string Message_PageContentNotFound = "PageContentNotFound";

        public const string Message_PageContentUriNotAvailable = "PageContentUriNotAvailable";

        public const string Message_PageContentCodeExist = "PageContentCodeExist";

        public const string Message_PageContentCodeContainSpecialCharacter = "PageContentCodeContainSpecialCharacter";

        public const string Message_PageContentCodeContainSlashCharacter = "PageContentCodeContainSlashCharacter";

        /// <summary>
        /// Computed once, on first use of the class, by turning a fixed text into a Guid through
        /// GuidUtils and keeping its string form.
        /// </summary>
        public static readonly string NullPageInherit = GuidUtils.GenerateGuidFromString("NullPageInherit").ToString();
    }
}
