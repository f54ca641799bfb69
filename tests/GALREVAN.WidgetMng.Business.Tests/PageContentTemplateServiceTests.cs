/*
 * Exercises IPageContentTemplateService in one test, from creation to deletion, and checks how a
 * page built from a template picks up its modules and layout. A layout with the single pane "hero"
 * is saved first. Then a template is saved that refers to that layout by LayoutId and carries one
 * module with a fixed id, so later asserts can compare ids and order. Modules are added, read and
 * updated, the template's layout is resolved and a page is saved from the template. Finally the
 * layout is deleted, and the template is deleted and saved again by code under another application
 * id.
 */
using GALREVAN.WidgetMng.Business.PageContentTemplates;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.PagesModels;

namespace GALREVAN.WidgetMng.Business.Tests
{
    public class PageContentTemplateServiceTests
    {
        [Fact]
        public async Task Templates_are_saved_patched_given_modules_used_by_pages_and_deleted()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            var layout = await host.Run((ILayoutService s) => s.SaveAsync(app, new LayoutRequestModel
            {
                Code = "landing", Name = "Landing", LayoutPath = "/landing.html", Content = "<body/>", Panes = new List<string> { "hero" }
            }, host.Actor));
            var heroId = Guid.NewGuid();
            var template = await host.Run((IPageContentTemplateService s) => s.SaveAsync(app, new PageContentTemplateRequestModel
            {
                Code = "campaign", Name = "Campaign", LayoutId = layout.Id,
                PageModulesInfo = new List<PageModuleInfo> { new PageModuleInfo { Id = heroId, Code = "hero", ModuleCode = "banner" } }
            }, host.Actor));

            // PatchUpdateAsync takes the template id separately, and the model sets only Title;
            // Name and the module count are expected to stay as saved.
            await host.Run((IPageContentTemplateService s) => s.PatchUpdateAsync(app, template.Id, new PageContentTemplateRequestModel { Title = "Spring campaign" }, host.Actor));
            var patched = await host.Run((IPageContentTemplateService s) => s.FindAsync(app, template.Id));
            Assert.Equal(("Spring campaign", "Campaign", 1), (patched.Title, patched.Name, patched.PageModulesInfo.Count));

            var newsId = Guid.NewGuid();
            // A news module definition is saved so that AddModuleAsync can name both its ModuleId
            // and its ModuleCode.
            var newsModule = await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Code = "news" }, host.Actor));
            await host.Run((IPageContentTemplateService s) => s.AddModuleAsync(app, template.Id, new PageModuleInfo { Id = newsId, Code = "news", Title = "News", ModuleId = newsModule.Id, ModuleCode = "news" }, host.Actor));
            // The added module is expected to be appended after hero, not placed before it.
            Assert.Equal(new[] { heroId, newsId }, (await host.Run((IPageContentTemplateService s) => s.GetAllModuleAsync(app, template.Id))).Select(x => x.Id));
            Assert.Equal("News", (await host.Run((IPageContentTemplateService s) => s.GetModuleAsync(app, template.Id, newsId))).Title);

            // The update targets the module by newsId, moves it to "hero" (the layout's only pane)
            // and publishes it.
            await host.Run((IPageContentTemplateService s) => s.UpdateModuleAsync(app, template.Id, newsId, new PageModuleRequestModel { Title = "Latest news", Pane = "hero", IsPublish = true }, host.Actor));
            var modules = (await host.Run((IPageContentTemplateService s) => s.ListPageModulesByPageAsync(app, template.Id))).ToList();
            // modules[1] is the news module, given the order asserted above.
            Assert.Equal(("Latest news", "hero"), (modules[1].Title, modules[1].Pane));

            // Every layout field is expected back as saved, including Content and Panes.
            var templateLayout = await host.Run((IPageContentTemplateService s) => s.FindPageLayoutByPageAsync(app, template.Id));
            Assert.Equal((layout.Id, "landing", "Landing", "/landing.html", "<body/>"),
                (templateLayout.LayoutId, templateLayout.LayoutCode, templateLayout.LayoutName, templateLayout.LayoutPath, templateLayout.LayoutContent));
            Assert.Equal(new[] { "hero" }, templateLayout.LayoutPanes);

            // The page names only the template, and is expected to take over the template's module
            // ids in the same order and the template's layout.
            var page = await host.Run((IPageContentService s) => s.SaveAsync(app, new PageContentRequestModel { Name = "Spring", PageTemplateId = template.Id }, host.Actor));
            Assert.Equal(new[] { heroId, newsId }, (await host.Run((IPageContentService s) => s.ListPageModulesByPageAsync(app, page.Id))).Select(x => x.Id));
            Assert.Equal("landing", (await host.Run((IPageContentService s) => s.FindPageLayoutByPageAsync(app, page.Id))).LayoutCode);
            // Only "news" was given IsPublish = true, through UpdateModuleAsync, so it alone is
            // listed as published.
            Assert.Equal(new[] { "news" }, (await host.Run((IPageContentService s) => s.ListPublishedPageModulesByPageAsync(app, page.Id))).Select(x => x.Code));
            // Once its layout is deleted, the template's layout lookup is expected to return null
            // rather than throw.
            await host.Run((ILayoutService s) => s.DeleteAsync(app, layout.Id, host.Actor));
            Assert.Null(await host.Run((IPageContentTemplateService s) => s.FindPageLayoutByPageAsync(app, template.Id)));

            // After DeleteManyAsync with a one-element array, the template is no longer found and
            // the listing counts zero records.
            await host.Run((IPageContentTemplateService s) => s.DeleteManyAsync(app, new[] { template.Id }, host.Actor));
            Assert.Null(await host.Run((IPageContentTemplateService s) => s.FindAsync(app, template.Id)));
            Assert.Equal(0, (await host.Run((IPageContentTemplateService s) => s.GetAllAsync(app, new PageContentTemplateQueryModel()))).TotalRecords);

            // A save with an ApplicationId other than app and code "campaign" is expected to leave
            // one template in app, found by code under the deleted template's Id.
            await host.Run((IPageContentTemplateService s) => s.SaveAsync(app, new PageContentTemplateRequestModel { ApplicationId = Guid.NewGuid(), Code = "campaign" }, host.Actor));
            Assert.Equal(template.Id, (await host.Run((IPageContentTemplateService s) => s.FindByCodeAsync(app, "campaign"))).Id);
            Assert.Equal(1, (await host.Run((IPageContentTemplateService s) => s.GetAllAsync(app, new PageContentTemplateQueryModel()))).TotalRecords);
        }
    }
}
