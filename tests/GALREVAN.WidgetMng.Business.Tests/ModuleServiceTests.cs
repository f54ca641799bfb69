/*
 * Two tests run module definitions and module contents through the same cycle on a fresh
 * WidgetMngHost. The cycle is: save by code, find, list by ids, paged search, soft delete of both,
 * save again by code, update by an explicit id, and saves with no code. Both tests check that a
 * code-based id is derived from the application, the entity type name and the code. A deleted
 * item's code saved again therefore gets the same id back. The final counts show that items
 * without a code each get their own row.
 */
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;

namespace GALREVAN.WidgetMng.Business.Tests
{
    public class ModuleServiceTests
    {
        [Fact]
        public async Task Module_definitions_are_saved_found_listed_and_deleted()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            var weather = await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Code = "weather", Name = "Weather" }, host.Actor));
            var clock = await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Code = "clock", Name = "Clock" }, host.Actor));

            // Example: for code "weather" the id is GenerateGuidFromString of
            // "{app}-ModuleDefinitionEntity-weather", so it depends on the application as well as
            // the code.
            Assert.Equal($"{app}-{nameof(ModuleDefinitionEntity)}-weather".GenerateGuidFromString(), weather.Id);
            Assert.Equal("Weather", (await host.Run((IModuleDefinitionService s) => s.FindAsync(app, weather.Id))).Name);
            // ListByIdsAsync answers in request order, with null for an id it does not know, so
            // listed has two entries.
            var listed = (await host.Run((IModuleDefinitionService s) => s.ListByIdsAsync(app, new[] { clock.Id, Guid.NewGuid() }))).ToList();
            Assert.Equal("clock", listed[0].Code);
            Assert.Null(listed[1]);
            // Name "eath" matches inside "Weather", so the name filter is a part match.
            var page = await host.Run((IModuleDefinitionService s) => s.GetAllAsync(app, new ModuleDefinitionQueryModel { Name = "eath" }));
            Assert.Equal(weather.Id, page.Content.Single().Id);

            await host.Run((IModuleDefinitionService s) => s.DeleteManyAsync(app, new[] { weather.Id, clock.Id }, host.Actor));
            Assert.Null(await host.Run((IModuleDefinitionService s) => s.FindAsync(app, weather.Id)));
            // Both rows are soft deleted, so the live count drops to 0.
            Assert.Equal(0, (await host.Run((IModuleDefinitionService s) => s.GetAllAsync(app, new ModuleDefinitionQueryModel()))).TotalRecords);
            var again = await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Code = "weather", Name = "Weather again" }, host.Actor));
            // The derived id makes the re-saved "weather" land on its deleted row.
            Assert.Equal(weather.Id, again.Id);

            var radioId = Guid.NewGuid();
            // The first save sets ApplicationId itself and the second leaves it unset; both
            // address the same row, and the second renames it.
            await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Id = radioId, ApplicationId = app, Code = "radio", Name = "Radio" }, host.Actor));
            await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Id = radioId, Code = "radio", Name = "Radio 2" }, host.Actor));
            Assert.Equal("Radio 2", (await host.Run((IModuleDefinitionService s) => s.FindAsync(app, radioId))).Name);
            await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Name = "Plain" }, host.Actor));
            await host.Run((IModuleDefinitionService s) => s.SaveAsync(app, new ModuleDefinitionEntity { Name = "Plain too" }, host.Actor));
            // Four live rows: weather, radio, "Plain" and "Plain too". The two saves without a
            // code each made a new row, and clock stays deleted.
            Assert.Equal(4, (await host.Run((IModuleDefinitionService s) => s.GetAllAsync(app, new ModuleDefinitionQueryModel()))).TotalRecords);
        }

        [Fact]
        public async Task Module_contents_are_saved_found_listed_and_deleted()
        {
            using var host = new WidgetMngHost();
            var app = host.ApplicationId;
            // IsPublish given on save comes back from FindAsync.
            var news = await host.Run((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Code = "news", Title = "News", IsPublish = true }, host.Actor));
            var offer = await host.Run((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Code = "offer", Title = "Offer" }, host.Actor));

            Assert.Equal($"{app}-{nameof(ModuleContentEntity)}-news".GenerateGuidFromString(), news.Id);
            Assert.True((await host.Run((IModuleContentService s) => s.FindAsync(app, news.Id))).IsPublish);
            // Same request order as for definitions, with null for the unknown id.
            var listed = (await host.Run((IModuleContentService s) => s.ListByIdsAsync(app, new[] { offer.Id, Guid.NewGuid() }))).ToList();
            Assert.Equal("offer", listed[0].Code);
            Assert.Null(listed[1]);
            // Search "offer" leaves out "news", so only the offer is listed.
            var page = await host.Run((IModuleContentService s) => s.GetAllAsync(app, new ModuleContentQueryModel { FullTextSearch = "offer" }));
            Assert.Equal(offer.Id, page.Content.Single().Id);

            await host.Run((IModuleContentService s) => s.DeleteManyAsync(app, new[] { news.Id, offer.Id }, host.Actor));
            Assert.Null(await host.Run((IModuleContentService s) => s.FindAsync(app, news.Id)));
            // After deletion the code lookup misses too.
            Assert.Null(await host.Run((IModuleContentService s) => s.FindByCodeAsync(app, "offer")));

            var again = await host.Run((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Code = "news", Title = "News again" }, host.Actor));
            // The derived id brings "news" back on its old row, and the find below shows the new
            // title.
            Assert.Equal(news.Id, again.Id);
            Assert.Equal("News again", (await host.Run((IModuleContentService s) => s.FindAsync(app, news.Id))).Title);

            var bannerId = Guid.NewGuid();
            await host.Run((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Id = bannerId, ApplicationId = app, Code = "banner", Title = "Banner" }, host.Actor));
            await host.Run((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Id = bannerId, Code = "banner", Title = "Banner 2" }, host.Actor));
            Assert.Equal("Banner 2", (await host.Run((IModuleContentService s) => s.FindAsync(app, bannerId))).Title);
            await host.Run((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Title = "Note" }, host.Actor));
            await host.Run((IModuleContentService s) => s.SaveAsync(app, new ModuleContentEntity { Title = "Note too" }, host.Actor));
            // Four live rows: news, banner and the two notes without a code; offer stays deleted.
            Assert.Equal(4, (await host.Run((IModuleContentService s) => s.GetAllAsync(app, new ModuleContentQueryModel()))).TotalRecords);
        }
    }
}
