/*
 * Tests the auth token sync and the wallet tokens endpoint against a fake worker. ServiceFactory
 * starts the service so that every HttpClient sends through FakeWorker, which answers from replies
 * each test registers under an exact URL. Each test adds its own wallet with a fresh key, so tests
 * sharing the fixture and its database do not meet. Sync calls AuthTokenSync directly with
 * services from a new scope, and Stored reads through a fresh context so results come from the
 * database.
 */
using System.Net;
using System.Text;
using BitcashService;
using BitcashService.Data;
using BitcashService.Data.Entities;
using BitcashService.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// Answers as the worker would, by the URL exactly as sent; any other URL fails the sync.
public class FakeWorker : HttpMessageHandler
{
    /// <summary>
    /// Keys are full URLs with their query escaping, as Reply builds them.
    /// </summary>
    public readonly Dictionary<string, (HttpStatusCode Status, string Json)> Replies = new();

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // OriginalString keeps the escaping the request was sent with, so keys must carry %20 and
        // %2F rather than a space and a slash.
        var (status, json) = Replies[request.RequestUri!.OriginalString];
        return Task.FromResult(new HttpResponseMessage(status)
        {
            Content = new StringContent(json, Encoding.UTF8, "application/json")
        });
    }
}

public class ServiceFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// One handler shared by every client the host builds, so replies a test adds are seen by the
    /// service.
    /// </summary>
    public readonly FakeWorker Worker = new();

    /// <summary>
    /// ConfigureHttpClientDefaults reaches every client from IHttpClientFactory, so the service's
    /// worker calls land on Worker instead of the network.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureServices(services => services.ConfigureHttpClientDefaults(
            client => client.ConfigurePrimaryHttpMessageHandler(() => Worker)));
}

public class AuthTokenSyncTests(ServiceFactory factory) : IClassFixture<ServiceFactory>
{
    /// <summary>
    /// Each call opens a new scope and context, so reads show saved rows rather than entities
    /// tracked earlier.
    /// </summary>
    BitcashDbContext NewDb() => factory.Services.CreateScope().ServiceProvider.GetRequiredService<BitcashDbContext>();

    async Task<Wallet> AddWallet(params WalletAuthToken[] tokens)
    {
        var db = NewDb();
        // The Guid keeps keys unique across tests; the prefix "key one/" is eight characters,
        // which Reply drops with [8..] and re-adds escaped.
        var wallet = new Wallet { WalletKey = "key one/" + Guid.NewGuid() };
        db.Wallets.Add(wallet);
        // Saved first so the database assigns WalletId, which the tokens then take.
        await db.SaveChangesAsync();
        foreach (var token in tokens) token.WalletId = wallet.WalletId;
        db.WalletAuthTokens.AddRange(tokens);
        await db.SaveChangesAsync();
        return wallet;
    }

    // Wallet keys hold a space and a slash, which reach the worker escaped.
    void Reply(Wallet wallet, HttpStatusCode status, string json) => factory.Worker.Replies[
        "http://localhost:8787/api/wallet/auth-tokens?wallet=key%20one%2F" + wallet.WalletKey[8..]] = (status, json);

    async Task Sync(Wallet wallet)
    {
        var services = factory.Services.CreateScope().ServiceProvider;
        await AuthTokenSync.SyncAuthTokensAsync(wallet, NewDb(), services.GetRequiredService<BitcashSettings>(),
            services.GetRequiredService<WalletSyncService>(), services.GetRequiredService<IHttpClientFactory>());
    }

    /// <summary>
    /// Ordering by Id keeps insertion order, so index 0 is the first token added.
    /// </summary>
    Task<List<WalletAuthToken>> Stored(int walletId) =>
        NewDb().WalletAuthTokens.Where(t => t.WalletId == walletId).OrderBy(t => t.Id).ToListAsync();

    [Fact]
    public async Task Endpoint_answers_stored_tokens_in_lowercase_then_refreshes_them_from_the_worker()
    {
        var client = factory.CreateClient();
        // Id 0 is expected to have no wallet, so the endpoint answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/wallets/0/auth-tokens")).StatusCode);

        // The stored cap 1 differs from the worker's 7, so the refresh is visible.
        var wallet = await AddWallet(new WalletAuthToken { AuthToken = "tok", DailyCap = 1 });
        Reply(wallet, HttpStatusCode.OK, """{"tokens":[{"authcompact":"tok","dailycap":7}],"count":1}""");

        var body = await client.GetStringAsync($"/api/wallets/{wallet.WalletId}/auth-tokens");
        Assert.Contains("\"authtoken\":\"tok\"", body);
        Assert.Contains("\"dailycap\":1", body);

        // The endpoint answers before the refresh shows, so this polls up to 50 times at 100 ms,
        // about 5 s, for the cap to become 7.
        for (var i = 0; i < 50 && (await Stored(wallet.WalletId))[0].DailyCap != 7; i++)
            await Task.Delay(100);
        Assert.Equal(7, (await Stored(wallet.WalletId))[0].DailyCap);
    }

    [Fact]
    public async Task Sync_applies_the_worker_values_by_its_rules_to_matching_tokens_of_the_wallet_only()
    {
        var old = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The "bare" token starts with non-default values, so its assertions show that fields the
        // worker omits are reset, not kept.
        var wallet = await AddWallet(
            new WalletAuthToken { AuthToken = "full" },
            new WalletAuthToken { AuthToken = "bare", Sites = "x", ExpiresAt = old, RevokedAt = old,
                DaySpent = 1, MonthSpent = 2, TotalSpent = 3, TotalTransactions = 4, DayEpoch = "d" },
            new WalletAuthToken { AuthToken = "unsent", DailyCap = 9 });
        // Another wallet with a token also named "full" checks that sync changes only the synced
        // wallet's tokens.
        var other = await AddWallet(new WalletAuthToken { AuthToken = "full", DailyCap = 9 });
        // Times are in milliseconds: 1700000000000 becomes 1700000000 seconds; null and "unknown"
        // match no stored token, and "unsent" is absent.
        Reply(wallet, HttpStatusCode.OK, """
            {"tokens":[
              {"authcompact":"full","sites":["s1","s2"],"servicetypes":["t"],"expiresat":1700000000000,
               "revokedat":1700000001000,"dailycap":5,"monthlycap":50,"dayspent":1.5,"dayepoch":"d2",
               "monthspent":2.5,"monthepoch":"m2","totalspent":3.5,"totaltransactions":6},
              {"authcompact":"bare"},
              {"authcompact":null,"dailycap":8},
              {"authcompact":"unknown","dailycap":8}],"count":4}
            """);

        await Sync(wallet);

        var tokens = await Stored(wallet.WalletId);
        var (full, bare, unsent) = (tokens[0], tokens[1], tokens[2]);
        // Arrays are stored joined by commas: ["s1","s2"] becomes "s1,s2".
        Assert.Equal(("s1,s2", "t"), (full.Sites, full.ServiceTypes));
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000).UtcDateTime, full.ExpiresAt);
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000001).UtcDateTime, full.RevokedAt);
        Assert.Equal((5m, 50m, 1.5m, 2.5m, 3.5m, 6), (full.DailyCap, full.MonthlyCap, full.DaySpent,
            full.MonthSpent, full.TotalSpent, full.TotalTransactions));
        Assert.Equal(("d2", "m2"), (full.DayEpoch, full.MonthEpoch));
        Assert.Equal(("", "", null, null, null), (bare.Sites, bare.ServiceTypes, bare.ExpiresAt, bare.RevokedAt, bare.DayEpoch));
        Assert.Equal((0m, 0m, 0m, 0), (bare.DaySpent, bare.MonthSpent, bare.TotalSpent, bare.TotalTransactions));
        // A token the worker did not send keeps its cap of 9.
        Assert.Equal(9, unsent.DailyCap);
        Assert.Equal(9, (await Stored(other.WalletId))[0].DailyCap);
    }

    [Fact]
    public async Task Sync_leaves_stored_tokens_unchanged_when_the_worker_fails()
    {
        var wallet = await AddWallet(new WalletAuthToken { AuthToken = "tok", DailyCap = 1 });
        // A 500 status with a valid body must not be applied, so the cap stays 1.
        Reply(wallet, HttpStatusCode.InternalServerError, """{"tokens":[{"authcompact":"tok","dailycap":7}],"count":1}""");

        await Sync(wallet);

        Assert.Equal(1, (await Stored(wallet.WalletId))[0].DailyCap);
    }
}
