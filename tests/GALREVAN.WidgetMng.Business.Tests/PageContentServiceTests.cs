/*
 * Drives IPageContentService end to end against a fresh WidgetMngHost per test, with each service
 * call in its own scope. The first test saves two layouts and then two pages, one naming its
 * layout by code and one by id. It checks lookups by id, code and uri, a patch, layout resolution,
 * a re-save by code and deletion. The second test checks which page modules count as published,
 * including ones inherited from a base page. It then imports pages from another application and
 * checks how their inheritance link is rewritten.
 */
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.PagesModels;

namespace GALREVAN.WidgetMng.Business.Tests
{
    public class PageContentServiceTests
    {
        [Fact]
        public async Task Pages_are_saved_found_patched_laid_out_and_deleted()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            // main has a LayoutPath that is later expected back through the page that names it
            // only by LayoutCode; side has no path and is named by LayoutId instead.
            var main = await host.Run((ILayoutService s) => s.SaveAsync(app, new LayoutRequestModel { Code = "main", Name = "Main", LayoutPath = "/main.html" }, host.Actor));
            var side = await host.Run((ILayoutService s) => s.SaveAsync(app, new LayoutRequestModel { Code = "side", Name = "Side" }, host.Actor));
            var home = await host.Run((IPageContentService s) => s.SaveAsync(app, new PageContentRequestModel { Name = "Home Page", LayoutCode = "main" }, host.Actor));
            var about = await host.Run((IPageContentService s) => s.SaveAsync(app, new PageContentRequestModel { Name = "About", LayoutId = side.Id }, host.Actor));

            // Neither Code nor Uri was given, so both are expected to come from the Name: "Home
            // Page" becomes "home-page".
            Assert.Equal(("home-page", "home-page"), (home.Code, home.Uri));
            Assert.Equal("Home Page", (await host.Run((IPageContentService s) => s.FindAsync(app, home.Id))).Name);
            Assert.Equal(home.Id, (await host.Run((IPageContentService s) => s.FindByCodeAsync(app, "home-page"))).Id);
            // about gets its uri "about" the same way, from the Name "About".
            Assert.Equal(about.Id, (await host.Run((IPageContentService s) => s.FindByUriAsync(app, "about"))).Id);

            // The patch model carries only Id and Title, and the assert below expects Name and
            // LayoutCode to keep their saved values.
            await host.Run((IPageContentService s) => s.PatchUpdateAsync(app, new PageContentPatchUpdateRequestModel { Id = home.Id, Title = "Welcome" }, host.Actor));
            var patched = await host.Run((IPageContentService s) => s.FindAsync(app, home.Id));
            Assert.Equal(("Welcome", "Home Page", "main"), (patched.Title, patched.Name, patched.LayoutCode));

            // home named its layout only by code "main", yet the lookup is expected to give main's
            // Id and path.
            var homeLayout = await host.Run((IPageContentService s) => s.FindPageLayoutByPageAsync(app, home.Id));
            Assert.Equal((main.Id, "/main.html"), (homeLayout.LayoutId, homeLayout.LayoutPath));
            Assert.Equal(side.Id, (await host.Run((IPageContentService s) => s.FindPageLayoutByPageAsync(app, about.Id))).LayoutId);

            // The pause puts more than a second between the first save of home and the save below.
            await Task.Delay(1100);
            // This save has no Id but has Code "home-page", and it is expected to land on the
            // existing page instead of creating a second one.
            var again = await host.Run((IPageContentService s) => s.SaveAsync(app, new PageContentRequestModel { Code = "home-page", Name = "Home" }, host.Actor));
            Assert.Equal(home.Id, again.Id);

            // After deletion, neither the id lookup nor the uri lookup may find the page.
            await host.Run((IPageContentService s) => s.DeleteAsync(app, home.Id, host.Actor));
            Assert.Null(await host.Run((IPageContentService s) => s.FindAsync(app, home.Id)));
            Assert.Null(await host.Run((IPageContentService s) => s.FindByUriAsync(app, "home-page")));
        }

        [Fact]
        public async Task Published_modules_take_inherited_ones_and_leave_out_unpublished_ones()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            // Each definition maps its code to ComponentKey code + "-widget", which the assert on
            // published ComponentKey values reads back.
            foreach (var code in new[] { "weather", "clock", "news" })
            {
                await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Code = code, ComponentKey = code + "-widget" }, host.Actor));
            }
            // Despite the variable name, this is module content coded "draft" with IsPublish
            // false; the page module "draft" refers to it by ModuleContentReferenceId.
            var news = await host.Run((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Code = "draft", IsPublish = false }, host.Actor));
            // The base page carries one published module, "header", on the clock definition.
            var basePage = await host.Run((IPageContentService s) => s.SaveAsync(app, new PageContentRequestModel
            {
                Name = "Base",
                IsBasePage = true,
                PageModulesInfo = new List<PageModuleInfo> { new PageModuleInfo { Code = "header", ModuleCode = "clock", IsPublish = true } }
            }, host.Actor));
            // Of the page's five modules, only "today" should count as published: "ended" ended
            // yesterday, "later" starts tomorrow, "hidden" is unpublished, and "draft" points at
            // unpublished content.
            var page = await host.Run((IPageContentService s) => s.SaveAsync(app, new PageContentRequestModel
            {
                Name = "Home",
                InheritFromPageId = basePage.Id.ToString(),
                PageModulesInfo = new List<PageModuleInfo>
                {
                    new PageModuleInfo { Code = "today", ModuleCode = "weather", IsPublish = true },
                    new PageModuleInfo { Code = "ended", ModuleCode = "weather", IsPublish = true, PublishEndDate = DateTime.Now.AddDays(-1) },
                    new PageModuleInfo { Code = "later", ModuleCode = "weather", IsPublish = true, PublishStartDate = DateTime.Now.AddDays(1) },
                    new PageModuleInfo { Code = "hidden", ModuleCode = "weather", IsPublish = false },
                    new PageModuleInfo { Code = "draft", ModuleCode = "news", IsPublish = true, ModuleContentReferenceId = news.Id }
                }
            }, host.Actor));

            var published = await host.Run((IPageContentService s) => s.ListPublishedPageModulesByPageAsync(app, page.Id));
            // The expected order puts the page's own module before the inherited "header".
            Assert.Equal(new[] { "today", "header" }, published.Select(x => x.Code));
            Assert.Equal(new[] { "weather-widget", "clock-widget" }, published.Select(x => x.ComponentKey));
            // The full list counts only the page's own five modules, without the inherited one.
            Assert.Equal(5, (await host.Run((IPageContentService s) => s.ListPageModulesByPageAsync(app, page.Id))).Count());

            // source is an application id other than app, and oldBaseId exists only among that
            // application's records.
            var source = Guid.NewGuid();
            var oldBaseId = Guid.NewGuid();
            // The batch overload saves into app records whose ApplicationId is source, and the
            // copy's InheritFromPageId names the source base page.
            await host.Run((IPageContentService s) => s.SaveAsync(app, new[]
            {
                new PageContentRequestModel { Id = oldBaseId, ApplicationId = source, Name = "Base", IsBasePage = true },
                new PageContentRequestModel { Id = Guid.NewGuid(), ApplicationId = source, Name = "Copy", InheritFromPageId = oldBaseId.ToString() }
            }, host.Actor));
            // The copy is expected to inherit from app's existing base page, so oldBaseId does not
            // survive the import.
            Assert.Equal(basePage.Id.ToString(), (await host.Run((IPageContentService s) => s.FindByCodeAsync(app, "copy"))).InheritFromPageId);
        }
    }
}
