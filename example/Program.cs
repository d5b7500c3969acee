/*
 * Reads its input from the first argument that does not start with "--". That argument names a
 * JSON file holding ApplicationId, Actor and Articles. Each article is saved in file order, and
 * one scoped ListAllAsync call with GetDetails set then prints the funds. Without such an argument
 * the host only starts and stops.
 */
using GALREVAN.Framework.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Example;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Starts the host; given a file of article saves, plays NewsMng's part for each, then prints the royalty funds.
await using var app = RoyaltyFundsHost.Build(args);
await app.StartAsync();

var articleFile = args.FirstOrDefault(x => !x.StartsWith("--"));
if (articleFile != null)
{
    var saves = JObject.Parse(await File.ReadAllTextAsync(articleFile));
    var applicationId = saves["ApplicationId"].ToObject<Guid>();
    var actor = saves["Actor"].ToObject<RequestUser>();
    // Saves run one at a time, because each waits for its Hangfire jobs to finish before the next
    // article begins.
    foreach (var article in saves["Articles"].ToObject<List<ArticleBaseModel>>())
    {
        await RoyaltyFundsHost.SaveArticleAsync(app.Services, applicationId, article, actor);
    }

    using var scope = app.Services.CreateScope();
    var royaltyFunds = await scope.ServiceProvider.GetRequiredService<IRoyaltyFundService>()
        .ListAllAsync(applicationId, new RoyaltyFundQueryModel { GetDetails = true });
    Console.WriteLine(JsonConvert.SerializeObject(royaltyFunds, Formatting.Indented));
}

await app.StopAsync();
