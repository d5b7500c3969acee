/*
 * Registers the royalty fund module with dependency injection. It sets the Syncfusion license,
 * binds database settings from configuration, and pools the SQL Server context. It then adds
 * scoped repositories, services, exporters, the importer, model factories and the article
 * after-save interceptor. Call it once at startup with a configuration that contains a
 * RoyaltyFundsDBSettings section.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.NewsMng.Business;
using GALREVAN.RoyaltyFundsMng.Business.ExportService;
using GALREVAN.RoyaltyFundsMng.Business.Implementation;
using GALREVAN.RoyaltyFundsMng.Business.ImportRoyaltyStandardService;
using GALREVAN.RoyaltyFundsMng.Business.Interceptors;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Business.ModelFactories;
using GALREVAN.RoyaltyFundsMng.Db;
using GALREVAN.RoyaltyFundsMng.Db.Configs;
using GALREVAN.RoyaltyFundsMng.Entities;
using Syncfusion.Licensing;

namespace GALREVAN.RoyaltyFundsMng.Business
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterRoyaltyFundsMngComponents(this IServiceCollection services, IConfiguration configuration)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            // Get returns null when the section is absent, so the section must exist for the
            // registrations below to work.
            var dbSettings = configuration.GetSection("RoyaltyFundsDBSettings").Get<RoyaltyFundsDBSettings>();
            services.AddSingleton(typeof(RoyaltyFundsDBSettings), dbSettings);
            // Pool size is 1024; pooled contexts are reset and reused, so a context must not keep
            // per-request state in its own fields.
            services.AddDbContextPool<RoyaltyFundsMngDbContext>(x => x.UseSqlServer(dbSettings.ConnectionString), 1024);

            // Each scoped registration yields one instance per scope, typically one per request.
            services.AddScoped<IRoyaltyFundRepository, RoyaltyFundRepository>();
            services.AddScoped<IRoyaltyFundService, RoyaltyFundService>();
            services.AddScoped<IExportRoyaltyFundService, ExportRoyaltyFundService>();
            services.AddScoped<IExportRoyaltyFundDetailService, ExportRoyaltyFundDetailService>();
            // Qualified with its namespace because that namespace and the class share the name
            // ImportRoyaltyStandardService.
            services.AddScoped<IImportRoyaltyStandardService, ImportRoyaltyStandardService.ImportRoyaltyStandardService>();
            services.AddScoped<IRoyaltyFundDetailService, RoyaltyFundDetailService>();
            services.AddScoped<IRoyaltyFundDetailRepository, RoyaltyFundDetailRepository>();
            services.AddScoped<IRoyaltyFundModelFactory, RoyaltyFundModelFactory>();
            services.AddScoped<IArticleAfterSavedInterceptor, ArticleRoyaltyFundAfterSavedInterceptor>();

            services.AddScoped<IRoyaltyFundDetailModelFactory, RoyaltyFundDetailModelFactory>();
            return services;
        }
      
    }
}
