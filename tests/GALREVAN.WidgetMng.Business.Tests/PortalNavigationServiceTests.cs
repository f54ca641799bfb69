/*
 * Checks IPortalNavigationService. The first test covers saving and re-saving by code, listing
 * with a publish filter and with sorting and paging, lookups by id and code, code availability,
 * deletion, and saving entries without a code. The second imports another application's entries in
 * one batch. It checks that their ids are renewed and that each ParentId follows either the new
 * parent or an existing one.
 */
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.Navigation;

namespace GALREVAN.WidgetMng.Business.Tests
{
    public class PortalNavigationServiceTests
    {
        [Fact]
        public async Task Navigation_entries_are_saved_listed_found_and_deleted()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            var home = await host.Run((IPortalNavigationService s) => s.SaveAsync(app, new PortalNavigationEntity
            {
                Code = "home", Name = "Home", IsPublish = true, LabelsObjs = new Dictionary<string, string> { ["en"] = "Home" }
            }, host.Actor));
            await host.Run((IPortalNavigationService s) => s.SaveAsync(app, new PortalNavigationEntity { Code = "draft", Name = "Draft", IsPublish = false }, host.Actor));
            // The entry has a new random Id but the Code "home", and the save is expected to
            // resolve to home.Id.
            var renamed = await host.Run((IPortalNavigationService s) => s.SaveAsync(app, new PortalNavigationEntity
            {
                Id = Guid.NewGuid(), Code = "home", Name = "Start", IsPublish = true, UrlPath = "/start"
            }, host.Actor));

            Assert.Equal(home.Id, renamed.Id);
            var found = await host.Run((IPortalNavigationService s) => s.FindAsync(app, home.Id));
            // LabelsObjs, set on the first save, comes back null after a re-save that omitted it,
            // so a re-save replaces fields rather than merging them.
            Assert.Equal(("Start", "/start", null), (found.Name, found.UrlPath, found.LabelsObjs));
            Assert.Equal(new[] { "home" }, (await host.Run((IPortalNavigationService s) => s.ListAllAsync(app, new PortalNavigationQueryModel { IsPublish = true }))).Select(x => x.Code));
            // "-Code" sorts by Code descending, giving "home" then "draft"; with PageSize 1, page
            // 2 holds "draft", out of 2 records on 2 pages.
            var page = await host.Run((IPortalNavigationService s) => s.GetAllAsync(app, new PortalNavigationQueryModel { Sort = "-Code", PageSize = 1, CurrentPage = 2 }));
            Assert.Equal((2, 2, "draft"), (page.TotalRecords, page.TotalPages, page.Content.Single().Code));
            Assert.Equal("Draft", (await host.Run((IPortalNavigationService s) => s.FindByCodeAsync(app, "draft"))).Name);
            // The third argument is an id to leave out: with null the code counts as taken, while
            // with home.Id its own holder is excluded and the code counts as free.
            Assert.False(await host.Run((IPortalNavigationService s) => s.IsCodeAvailable(app, "home", null)));
            Assert.True(await host.Run((IPortalNavigationService s) => s.IsCodeAvailable(app, "home", home.Id)));

            await host.Run((IPortalNavigationService s) => s.DeleteAsync(app, home.Id, host.Actor));
            Assert.Null(await host.Run((IPortalNavigationService s) => s.FindAsync(app, home.Id)));
            // Deletion frees the code again.
            Assert.True(await host.Run((IPortalNavigationService s) => s.IsCodeAvailable(app, "home", null)));

            // Entries without a Code do not clash with each other, so together with "draft" three
            // entries are listed.
            await host.Run((IPortalNavigationService s) => s.SaveAsync(app, new PortalNavigationEntity { Name = "Divider" }, host.Actor));
            await host.Run((IPortalNavigationService s) => s.SaveAsync(app, new PortalNavigationEntity { Name = "Divider too" }, host.Actor));
            Assert.Equal(3, (await host.Run((IPortalNavigationService s) => s.ListAllAsync(app, new PortalNavigationQueryModel()))).Count());
        }

        [Fact]
        public async Task Entries_of_another_application_are_rekeyed_with_children_pointing_at_new_parents()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            var source = Guid.NewGuid();
            var oldParentId = Guid.NewGuid();
            var oldGuidesId = Guid.NewGuid();
            // app already holds "guides", so the imported "guides" is expected to map onto this
            // entry.
            var guides = await host.Run((IPortalNavigationService s) => s.SaveAsync(app, new PortalNavigationEntity { Code = "guides", Name = "Guides" }, host.Actor));
            // "api" comes before its parent "docs", so parent links are resolved across the whole
            // batch, not in list order.
            await host.Run((IPortalNavigationService s) => s.SaveAsync(app, new[]
            {
                new PortalNavigationEntity { Id = Guid.NewGuid(), ApplicationId = source, Code = "api", Name = "API", ParentId = oldParentId },
                new PortalNavigationEntity { Id = oldParentId, ApplicationId = source, Code = "docs", Name = "Docs", LinkTypeObj = "page" },
                new PortalNavigationEntity { Id = oldGuidesId, ApplicationId = source, Code = "guides", Name = "Guides" },
                new PortalNavigationEntity { Id = Guid.NewGuid(), ApplicationId = source, Code = "howto", Name = "How to", ParentId = oldGuidesId }
            }, host.Actor));

            var parent = await host.Run((IPortalNavigationService s) => s.FindByCodeAsync(app, "docs"));
            var child = await host.Run((IPortalNavigationService s) => s.FindByCodeAsync(app, "api"));
            // The imported parent gets a new id, and the child's ParentId follows it.
            Assert.NotEqual(oldParentId, parent.Id);
            Assert.Equal(parent.Id, child.ParentId);
            // The record moves to app and keeps its LinkTypeObj.
            Assert.Equal((app, "page"), (parent.ApplicationId, parent.LinkTypeObj.ToString()));
            // howto's old parent id is expected to become the id of app's existing "guides" entry.
            Assert.Equal(guides.Id, (await host.Run((IPortalNavigationService s) => s.FindByCodeAsync(app, "howto"))).ParentId);
        }
    }
}
