using System.Linq.Expressions;
using GALREVAN.WidgetMng.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Newtonsoft.Json;

namespace GALREVAN.WidgetMng.Db
{
    /// <summary>
    /// The widget management database; its model is the schema.
    /// </summary>
    public class WidgetMngDataContext : DbContext
    {
        public WidgetMngDataContext(DbContextOptions<WidgetMngDataContext> options) : base(options)
        {
        }

        public DbSet<LayoutEntity> LayoutEntities { get; set; }
        public DbSet<ModuleDefinitionEntity> ModuleDefinitionEntities { get; set; }
        public DbSet<ModuleContentEntity> ModuleContentEntities { get; set; }
        public DbSet<PageContentEntity> PageContentEntities { get; set; }
        public DbSet<PageContentTemplateEntity> PageContentTemplateEntities { get; set; }
        public DbSet<PortalNavigationEntity> NavigationEntities { get; set; }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // The entities' text and object members may be null in the database.
            configurationBuilder.Conventions.Remove(typeof(NonNullableReferencePropertyConvention));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<PortalNavigationEntity>().ToTable("PortalNavigations");

            // Typed values are kept as JSON text.
            var layout = modelBuilder.Entity<LayoutEntity>();
            AsJson(layout, x => x.Panes);
            AsJson(layout, x => x.LabelsObjs);
            AsJson(layout, x => x.MetadataContentObj);

            var moduleDefinition = modelBuilder.Entity<ModuleDefinitionEntity>();
            AsJson(moduleDefinition, x => x.LabelsObjs);
            AsJson(moduleDefinition, x => x.MetadataContentObj);
            AsJson(moduleDefinition, x => x.ACLObject);

            var moduleContent = modelBuilder.Entity<ModuleContentEntity>();
            AsJson(moduleContent, x => x.LabelsObjs);
            AsJson(moduleContent, x => x.MetadataContentObj);
            AsJson(moduleContent, x => x.ACLObject);

            var page = modelBuilder.Entity<PageContentEntity>();
            AsJson(page, x => x.LayoutPanes);
            AsJson(page, x => x.PageModulesInfo);
            AsJson(page, x => x.PageContentTypeObj);
            AsJson(page, x => x.LabelsObjs);
            AsJson(page, x => x.MetadataContentObj);
            AsJson(page, x => x.ACLObject);

            var template = modelBuilder.Entity<PageContentTemplateEntity>();
            AsJson(template, x => x.PageModulesInfo);
            AsJson(template, x => x.PageContentTypeObj);
            AsJson(template, x => x.LabelsObjs);
            AsJson(template, x => x.MetadataContentObj);
            AsJson(template, x => x.ACLObject);
        }

        private static void AsJson<TEntity, TProperty>(EntityTypeBuilder<TEntity> entity, Expression<Func<TEntity, TProperty>> property)
            where TEntity : class
        {
            entity.Property(property).HasConversion(
                value => JsonConvert.SerializeObject(value),
                text => JsonConvert.DeserializeObject<TProperty>(text));
        }
    }
}
