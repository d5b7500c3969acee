/*
 * The module's registrations go into a separate ServiceCollection only so they can be listed. Each
 * listed type is then resolved from a scope of the running host, and both counts on the new
 * database must be 0.
 */
using GALREVAN.RoyaltyFundsMng.Business;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.RoyaltyFundsMng.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task Start_ResolvesEveryServiceThatTheModuleRegisters_OnItsSchema()
        {
            using var host = new TestHost();
            var registered = new ServiceCollection()
                .RegisterRoyaltyFundsMngComponents(host.App.Services.GetRequiredService<IConfiguration>());

            using var scope = host.App.Services.CreateScope();
            // Open generic definitions are skipped because GetRequiredService cannot resolve an
            // unbound generic type.
            foreach (var service in registered.Where(x => !x.ServiceType.IsGenericTypeDefinition))
            {
                Assert.NotNull(scope.ServiceProvider.GetRequiredService(service.ServiceType));
            }

            Assert.Equal(0, await host.Get<IRoyaltyFundService>().GetCountAsync(TestHost.ApplicationId, new RoyaltyFundQueryModel()));
            Assert.Equal(0, await host.Get<IRoyaltyFundDetailService>().GetCountAsync(TestHost.ApplicationId, new RoyaltyFundDetailQueryModel()));
        }
    }
}
