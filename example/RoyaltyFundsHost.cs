/*
 * Builds a self-contained web host for the royalty funds module and replays article saves against
 * it. Build registers one in-memory article store under three service types, plus a cache and
 * category and system-parameter services filled from the BaseCategories and SysParams
 * configuration sections. It also sets up Hangfire on in-memory storage, registers the module and
 * creates its schema. SaveArticleAsync resolves the store and JobStorage from the provider Build
 * returns. It stores the article, runs the interceptors, then polls Hangfire until the queued jobs
 * are done.
 */
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.ArticleExtend;
using GALREVAN.RoyaltyFundsMng.Business;
using GALREVAN.RoyaltyFundsMng.Db;
using Hangfire;
using Hangfire.InMemory;

namespace GALREVAN.RoyaltyFundsMng.Example
{
    /// <summary>
    /// The GALREVAN web host's part, as that host does it: the services that it hands the module, Hangfire, the module's start and its schema
    /// </summary>
    public static class RoyaltyFundsHost
    {
        public static WebApplication Build(string[] args, string? webRootPath = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
                WebRootPath = webRootPath ?? Path.Combine(AppContext.BaseDirectory, "wwwroot")
            });
            // Port 0 lets the system pick a free loopback port.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var configuration = builder.Configuration;

            // One instance backs all three registrations, so articles stored by SaveArticleAsync
            // are the ones the module reads through IArticleRepository and
            // IArticleExtendRepository.
            var articles = new InMemoryArticleRepository();
            builder.Services.AddSingleton(articles);
            builder.Services.AddSingleton<IArticleRepository>(articles);
            builder.Services.AddSingleton<IArticleExtendRepository>(articles);
            builder.Services.AddSingleton<ICacheService, InMemoryCacheService>();
            builder.Services.AddSingleton<IBaseCategoryService>(new InMemoryBaseCategoryService(
                configuration.GetSection("BaseCategories").Get<Dictionary<string, List<BaseCategoryEntity>>>()));
            builder.Services.AddSingleton<ISysParamService>(new InMemorySysParamService(
                configuration.GetSection("SysParams").Get<Dictionary<string, string>>()));
            // With no retries a failing job goes straight to Failed, which the wait loop in
            // SaveArticleAsync counts as finished.
            builder.Services.AddHangfire(x => x.UseInMemoryStorage().UseFilter(new AutomaticRetryAttribute { Attempts = 0 }));
            builder.Services.AddHangfireServer();

            builder.Services.RegisterRoyaltyFundsMngComponents(configuration);

            var app = builder.Build();
            using (var scope = app.Services.CreateScope())
            {
                // EnsureCreated builds the schema at build time and leaves an existing database
                // unchanged.
                scope.ServiceProvider.GetRequiredService<RoyaltyFundsMngDbContext>().Database.EnsureCreated();
            }

            return app;
        }

        /// <summary>
        /// Saves an article as NewsMng does: keeps it, calls every after-saved interceptor in order, then waits until Hangfire has run what they enqueued
        /// </summary>
        public static async Task SaveArticleAsync(IServiceProvider services, Guid applicationId, ArticleBaseModel article, RequestUser actor)
        {
            var articles = services.GetRequiredService<InMemoryArticleRepository>();
            // previous stays null for a new article, so interceptors receive either the old
            // version or null alongside the new one.
            articles.Articles.TryGetValue(article.Id, out var previous);
            articles.Articles[article.Id] = article;

            var monitoring = services.GetRequiredService<JobStorage>().GetMonitoringApi();
            // Counters are read before the interceptors run, so only jobs that end after this
            // point count.
            var before = monitoring.GetStatistics();
            using (var scope = services.CreateScope())
            {
                foreach (var interceptor in scope.ServiceProvider.GetServices<IArticleAfterSavedInterceptor>().OrderBy(x => x.Order))
                {
                    await interceptor.Intercept(applicationId, previous, article, actor);
                }
            }

            // waited counts 20 ms sleeps, so the timeout comes after roughly 30 seconds of delay
            // plus the time spent checking.
            for (var waited = 0; ; waited += 20)
            {
                var now = monitoring.GetStatistics();
                // Done when nothing is queued or running and more jobs have ended than before. For
                // example, 3 succeeded plus 1 failed before and 5 plus 1 now, with empty queues,
                // ends the wait.
                if (now.Enqueued + now.Processing == 0 && now.Succeeded + now.Failed > before.Succeeded + before.Failed)
                {
                    if (now.Failed > before.Failed)
                    {
                        // The message surfaced is the one on the first entry Hangfire lists among
                        // failed jobs.
                        throw new InvalidOperationException(monitoring.FailedJobs(0, 1).First().Value.ExceptionMessage);
                    }

                    return;
                }

                if (waited > 30000)
                {
                    throw new TimeoutException($"Hangfire did not run the job of article {article.Id}.");
                }

                await Task.Delay(20);
            }
        }
    }
}
