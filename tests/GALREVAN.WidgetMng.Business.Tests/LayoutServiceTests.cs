/*
 * Drives ILayoutService through one WidgetMngHost in a single test, with each step run through
 * host.Run against the host's application and actor. It checks single and batch saves and lookup
 * by id and by code. It also checks case-blind full-text search, a partial patch and code
 * availability. Finally it covers soft delete, reuse of a deleted layout's id when its code is
 * saved again, and a patch with no id creating a layout.
 */
using GALREVAN.WidgetMng.Models;

namespace GALREVAN.WidgetMng.Business.Tests
{
    public class LayoutServiceTests
    {
        [Fact]
        public async Task Layouts_are_saved_found_listed_patched_and_deleted()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            var main = await host.Run((ILayoutService s) => s.SaveAsync(app, new LayoutRequestModel
            {
                Code = "main", Name = "Main", Content = "<main/>", Panes = new List<string> { "top", "body" }
            }, host.Actor));
            // Results come back in input order, so batch[0] is "side", as the code lookup below
            // confirms.
            var batch = (await host.Run((ILayoutService s) => s.SaveAsync(app, new[]
            {
                new LayoutRequestModel { Code = "side", Name = "Side bar" },
                new LayoutRequestModel { Code = "wide", Name = "Wide Screen" }
            }, host.Actor))).ToList();

            Assert.Equal(2, batch.Count);
            var found = await host.Run((ILayoutService s) => s.FindAsync(app, main.Id));
            Assert.Equal(new[] { "top", "body" }, found.Panes);
            Assert.Equal(batch[0].Id, (await host.Run((ILayoutService s) => s.FindByCodeAsync(app, "side"))).Id);

            // Lower-case "screen" must match only "Wide Screen", so search ignores case, and
            // "Main" and "Side bar" do not match.
            var page = await host.Run((ILayoutService s) => s.GetAllAsync(app, new LayoutQueryModel { FullTextSearch = "screen" }));
            Assert.Equal(1, page.TotalRecords);
            Assert.Equal("wide", page.Content.Single().Code);

            await host.Run((ILayoutService s) => s.PatchUpdateAsync(app, new LayoutPatchUpdateRequestModel { Id = main.Id, Name = "Main layout" }, host.Actor));
            var patched = await host.Run((ILayoutService s) => s.FindAsync(app, main.Id));
            // Fields the patch leaves null keep their values.
            Assert.Equal(("Main layout", "<main/>", "main"), (patched.Name, patched.Content, patched.Code));

            Assert.False(await host.Run((ILayoutService s) => s.IsCodeAvailable(app, "main", null)));
            // Passing the owner's id makes that layout's own code count as available.
            Assert.True(await host.Run((ILayoutService s) => s.IsCodeAvailable(app, "main", main.Id)));
            Assert.True(await host.Run((ILayoutService s) => s.IsCodeAvailable(app, "free", null)));

            Assert.Equal(main.Id, (await host.Run((ILayoutService s) => s.DeleteAsync(app, main.Id, host.Actor))).Id);
            Assert.Null(await host.Run((ILayoutService s) => s.FindAsync(app, main.Id)));
            Assert.Null(await host.Run((ILayoutService s) => s.FindByCodeAsync(app, "main")));

            var again = await host.Run((ILayoutService s) => s.SaveAsync(app, new LayoutRequestModel { Code = "main", Name = "Main again" }, host.Actor));
            // Saving a deleted layout's code again returns the old id, so the deleted row is
            // reused.
            Assert.Equal(main.Id, again.Id);
            Assert.Equal("Main again", (await host.Run((ILayoutService s) => s.FindByCodeAsync(app, "main"))).Name);
            // A patch with no id creates a layout, and the result carries its new id.
            var created = await host.Run((ILayoutService s) => s.PatchUpdateAsync(app, new LayoutPatchUpdateRequestModel { Code = "new", Name = "New" }, host.Actor));
            Assert.Equal("New", (await host.Run((ILayoutService s) => s.FindAsync(app, created.Id))).Name);
        }
    }
}
