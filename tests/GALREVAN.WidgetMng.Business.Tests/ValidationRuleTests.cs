/*
 * Checks the messages of the ArgumentException that services throw for bad input, read through
 * WidgetMngHost.ErrorOf. Covered are codes with a space or slash, codes held by another record,
 * page uri clashes and missing pages. Also covered are lookups of module definitions, templates
 * and template modules that do not exist. Some tests also confirm that a refused call left the
 * stored data unchanged.
 */
using GALREVAN.WidgetMng.Business.PageContentTemplates;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.PagesModels;

namespace GALREVAN.WidgetMng.Business.Tests
{
    public class ValidationRuleTests
    {
        /// <summary>
        /// Each InlineData value runs the whole test on a fresh host and database.
        /// </summary>
        [Theory]
        [InlineData("two words")]
        [InlineData("with/slash")]
        public async Task Codes_with_special_characters_are_refused(string code)
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            // Layouts are checked through PatchUpdateAsync with no Id, the other services through
            // SaveAsync; each expects its own message.
            Assert.Equal("LayoutCodeContainSpecialCharacter", await host.ErrorOf((ILayoutService s) => s.PatchUpdateAsync(app, new LayoutPatchUpdateRequestModel { Code = code }, host.Actor)));
            Assert.Equal("ModuleCodeContainSpecialCharacter", await host.ErrorOf((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Code = code }, host.Actor)));
            Assert.Equal("ModuleCodeContainSpecialCharacter", await host.ErrorOf((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Code = code }, host.Actor)));
            Assert.Equal("PageContentTemplateCodeContainSpecialCharacter", await host.ErrorOf((IPageContentTemplateService s) => s.SaveAsync(app, new PageContentTemplateRequestModel { Code = code }, host.Actor)));
            // The refused layout patch is expected to have stored no layout.
            Assert.Equal(0, (await host.Run((ILayoutService s) => s.GetAllAsync(app, new LayoutQueryModel()))).TotalRecords);
        }

        [Fact]
        public async Task A_code_held_by_another_record_is_refused()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            // "taken" is given to one record in each of four services, and "other" to a second
            // layout.
            await host.Run((ILayoutService s) => s.SaveAsync(app, new LayoutRequestModel { Code = "taken" }, host.Actor));
            var other = await host.Run((ILayoutService s) => s.SaveAsync(app, new LayoutRequestModel { Code = "other" }, host.Actor));
            await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Code = "taken" }, host.Actor));
            await host.Run((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Code = "taken" }, host.Actor));
            await host.Run((IPageContentTemplateService s) => s.SaveAsync(app, new PageContentTemplateRequestModel { Code = "taken" }, host.Actor));

            // Patching the second layout to a code another layout holds is refused.
            Assert.Equal("LayoutCodeExist", await host.ErrorOf((ILayoutService s) => s.PatchUpdateAsync(app, new LayoutPatchUpdateRequestModel { Id = other.Id, Code = "taken" }, host.Actor)));
            // A new Id with the same app and code makes the clash with a different record, not
            // with the holder.
            Assert.Equal("ModuleCodeExist", await host.ErrorOf((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Id = Guid.NewGuid(), ApplicationId = app, Code = "taken" }, host.Actor)));
            Assert.Equal("ModuleCodeExist", await host.ErrorOf((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Id = Guid.NewGuid(), ApplicationId = app, Code = "taken" }, host.Actor)));
            // This template save has no Id and is refused because a template already holds
            // "taken".
            Assert.Equal("ModuleCodeExist", await host.ErrorOf((IPageContentTemplateService s) => s.SaveAsync(app, new PageContentTemplateRequestModel { Code = "taken" }, host.Actor)));
            // The refused patch left the second layout's code unchanged.
            Assert.Equal("other", (await host.Run((ILayoutService s) => s.FindAsync(app, other.Id))).Code);
        }

        [Fact]
        public async Task Page_errors_name_the_uri_or_the_missing_page()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            // This page gets the uri "about" from its Name.
            await host.Run((IPageContentService s) => s.SaveAsync(app, new PageContentRequestModel { Name = "About" }, host.Actor));

            // An explicit Uri already held by another page is refused.
            Assert.Equal("PageContentUriNotAvailable", await host.ErrorOf((IPageContentService s) => s.SaveAsync(app, new PageContentRequestModel { Name = "About us", Uri = "about" }, host.Actor)));
            // Patching an id that matches no page reports the page as not found.
            Assert.Equal("PageContentNotFound", await host.ErrorOf((IPageContentService s) => s.PatchUpdateAsync(app, new PageContentPatchUpdateRequestModel { Id = Guid.NewGuid(), Name = "Lost" }, host.Actor)));
            // The refused save stored nothing; "about-us" is the code the Name "About us" would
            // get.
            Assert.Null(await host.Run((IPageContentService s) => s.FindByCodeAsync(app, "about-us")));
        }

        [Fact]
        public async Task Missing_module_definitions_templates_and_template_modules_are_reported()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            // A real template without modules lets the UpdateModuleAsync call below get past the
            // template lookup to the module lookup.
            var template = await host.Run((IPageContentTemplateService s) => s.SaveAsync(app, new PageContentTemplateRequestModel { Code = "plain" }, host.Actor));

            // Deleting an id that matches no definition reports the definition as not found.
            Assert.Equal("ModuleDefinitionNotFound", await host.ErrorOf((IModuleDefinitionService s) => s.DeleteManyAsync(app, new[] { Guid.NewGuid() }, host.Actor)));
            // A random template id is refused both when reading and when adding modules.
            Assert.Equal("PageTemplateNotFound", await host.ErrorOf((IPageContentTemplateService s) => s.GetAllModuleAsync(app, Guid.NewGuid())));
            Assert.Equal("PageTemplateNotFound", await host.ErrorOf((IPageContentTemplateService s) => s.AddModuleAsync(app, Guid.NewGuid(), new PageModuleInfo(), host.Actor)));
            Assert.Equal("PageTemplateModuleNotFound", await host.ErrorOf((IPageContentTemplateService s) => s.UpdateModuleAsync(app, template.Id, Guid.NewGuid(), new PageModuleRequestModel(), host.Actor)));
        }
    }
}
