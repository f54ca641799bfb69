/*
 * Defines string keys for validation and lookup messages, with one static class for each kind of
 * record: navigation, layout, module content, module definition and page content template. Each
 * constant's value is its own name without the Message_ prefix. Because they are const, the values
 * are copied into any code that reads them at compile time.
 */
namespace GALREVAN.WidgetMng.Business
{
    public static class NavigationConstants
    {
        public const string Message_NavigationCodeExist = "NavigationCodeExist";
        /// <summary>
        /// Every group has separate keys for the special-character check and the slash check, so a
        /// caller can report the two cases apart.
        /// </summary>
        public const string Message_NavigationCodeContainSpecialCharacter = "NavigationCodeContainSpecialCharacter";

        public const string Message_NavigationCodeContainSlashCharacter = "NavigationCodeContainSlashCharacter";

        public const string Message_NavigationNotFound = "NavigationNotFound";
    }

    public static class LayoutConstants
    {
        public const string Message_LayoutNotFound = "LayoutNotFound";
        public const string Message_LayoutCodeExist = "LayoutCodeExist";
        public const string Message_LayoutCodeContainSpecialCharacter = "LayoutCodeContainSpecialCharacter";

        public const string Message_LayoutCodeContainSlashCharacter = "LayoutCodeContainSlashCharacter";
    }

    public static class ModuleContentConstants
    {
        public const string Message_ModuleContentNotFound = "ModuleContentNotFound";
        /// <summary>
        /// ModuleContentConstants and ModuleDefinitionConstants both declare
        /// Message_ModuleInfoNotFound, Message_ModuleCodeExist and the two module code character
        /// keys with identical values. The value alone therefore does not tell which group produced
        /// it.
        /// </summary>
        public const string Message_ModuleInfoNotFound = "ModuleInfoNotFound";
        public const string Message_ModuleCodeExist = "ModuleCodeExist";
        public const string Message_ModuleCodeContainSpecialCharacter = "ModuleCodeContainSpecialCharacter";

        public const string Message_ModuleCodeContainSlashCharacter = "ModuleCodeContainSlashCharacter";
    }

    public static class ModuleDefinitionConstants
    {
        public const string Message_ModuleDefinitionNotFound = "ModuleDefinitionNotFound";
        public const string Message_ModuleInfoNotFound = "ModuleInfoNotFound";
        public const string Message_ModuleCodeExist = "ModuleCodeExist";
        public const string Message_ModuleCodeContainSpecialCharacter = "ModuleCodeContainSpecialCharacter";

        public const string Message_ModuleCodeContainSlashCharacter = "ModuleCodeContainSlashCharacter";
    }
    
    public static class PageContentTemplateConstants
    {
        /// <summary>
        /// This group has separate not-found keys for a page template module and for the page
        /// template itself, while its code keys use the PageContentTemplate name.
        /// </summary>
        public const string Message_PageTemplateModuleNotFound = "PageTemplateModuleNotFound";
        public const string Message_PageTemplateNotFound = "PageTemplateNotFound";
        public const string Message_PageContentTemplateCodeExist = "PageContentTemplateCodeExist";
        public const string Message_PageContentTemplateCodeContainSpecialCharacter = "PageContentTemplateCodeContainSpecialCharacter";
        
        public const string Message_PageContentTemplateCodeContainSlashCharacter = "PageContentTemplateCodeContainSlashCharacter";
    }
}
