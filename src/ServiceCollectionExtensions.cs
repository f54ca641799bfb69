/*
 * Wires the widget management module into dependency injection: caching first, then database
 * settings bound from configuration, a pooled SQL Server data context, and a scoped repository and
 * service for each area.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Cache.Integrations;
using GALREVAN.WidgetMng.Business.Navigations.Dapper;
using GALREVAN.WidgetMng.Business.PageContentTemplates;
using GALREVAN.WidgetMng.Db;
using GALREVAN.WidgetMng.Db.Configs;

namespace GALREVAN.WidgetMng.Business
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterWidgetMngComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.RegisterCacheComponents(configuration);
            // Binds the section named after the settings type; a missing section yields null,
            // which the singleton registration on the next line rejects.
            var dbSettings = configuration.GetSection(nameof(WidgetMngDbSettings)).Get<WidgetMngDbSettings>();
            services.AddSingleton(typeof(WidgetMngDbSettings), dbSettings);
            // The options lambda runs when a pooled context is first built, and reads the
            // connection string from the settings captured above.
            services.AddDbContextPool<WidgetMngDataContext>((x) => x.UseSqlServer(dbSettings.ConnectionString));

            // Scoped lifetime gives each request scope one instance of each registered type,
            // shared by everything resolved in that scope.
            services.AddScoped<IModuleDefinitionRepository, ModuleDefinitionRepository>();
            services.AddScoped<IModuleDefinitionService, ModuleDefinitionService>();
            services.AddScoped<IModuleContentRepository, ModuleContentRepository>();
            services.AddScoped<IModuleContentService, ModuleContentService>();
            services.AddScoped<IPageContentRepository, PageContentRepository>();
            services.AddScoped<IPageContentService, PageContentService>();
            services.AddScoped<IPageContentTemplateRepository, PageContentTemplateRepository>();
            services.AddScoped<IPageContentTemplateService, PageContentTemplateService>();
            // Navigation is the only area whose repository comes from the Dapper namespace.
            services.AddScoped<IPortalNavigationRepository, DapperPortalNavigationRepository>();
            services.AddScoped<IPortalNavigationService, PortalNavigationService>();
            services.AddScoped<ILayoutRepository, LayoutRepository>();
            services.AddScoped<ILayoutService, LayoutService>();
            return services;
        }
    }
}
