/*
 * Configures a PostgreSQL-backed web service, makes sure its schema exists, and serves one
 * endpoint that lists a wallet's stored auth tokens. After reading them, the endpoint starts a
 * background refresh. The refresh fetches the wallet's tokens from the worker service and copies
 * their limits, spend counters and revocation times onto the matching stored rows. It runs in its
 * own DI scope, so it gets its own database context.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.Cryptography;
using BitcashService;
using BitcashService.Services;
using BitcashService.Data;
using BitcashService.Data.Entities;
using DatabaseSetup;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Npgsql;

// ── Start ─────────────────────────────────────────────────────────────────────

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddDbContext<BitcashDbContext>(o =>
    o.UseNpgsql(builder.Configuration.GetConnectionString("Bitcash")));
builder.Services.AddSingleton(builder.Configuration.GetSection("Bitcash").Get<BitcashSettings>()!);
builder.Services.AddScoped<WalletSyncService>();
builder.Services.AddHttpClient();
// This applies only to minimal API responses: each name is lowercased whole, so WalletId is sent
// as walletid rather than camelCase walletId.
builder.Services.ConfigureHttpJsonOptions(o =>
    o.SerializerOptions.PropertyNamingPolicy = new LowerCaseNamingPolicy());

var app = builder.Build();
// Runs before app.Run, so the schema exists before the first request is served.
SchemaSetup.EnsureCreated(app.Services);

app.MapGet("/api/wallets/{walletId}/auth-tokens",
    async (int walletId, BitcashDbContext db, IServiceScopeFactory scopes) =>
{
    var wallet = await db.Wallets.FindAsync(walletId);
    if (wallet is null)
        return Results.NotFound();

    // These are read before the sync starts, so the response shows the values stored so far; the
    // worker's updates appear on a later call.
    var tokens = await db.WalletAuthTokens.Where(t => t.WalletId == walletId).ToListAsync();

    // Fire-and-forget: the sync runs in a scope of its own, so it outlives this request.
    _ = Task.Run(async () =>
    {
        // The request's scoped context is disposed when the request ends, so the sync resolves a
        // fresh context and services from this scope, which lasts until the sync finishes.
        using var scope = scopes.CreateScope();
        var services = scope.ServiceProvider;
        await AuthTokenSync.SyncAuthTokensAsync(wallet,
            services.GetRequiredService<BitcashDbContext>(),
            services.GetRequiredService<BitcashSettings>(),
            services.GetRequiredService<WalletSyncService>(),
            services.GetRequiredService<IHttpClientFactory>());
    });

    return Results.Ok(tokens);
});

app.Run();

// ── Naming policy ─────────────────────────────────────────────────────────────

sealed class LowerCaseNamingPolicy : JsonNamingPolicy
{
    public override string ConvertName(string name) => name.ToLowerInvariant();
}

// ── Helper: fire-and-forget background auth token sync ───────────────────────

static class AuthTokenSync
{
    public static async Task SyncAuthTokensAsync(
        Wallet wallet,
        BitcashDbContext db,
        BitcashSettings settings,
        WalletSyncService sync,
        IHttpClientFactory httpFactory)
    {
        // Any exception ends the sync quietly, and nothing is saved.
        try
        {
            var walletKey  = sync.RevealWalletKey(wallet);
            var httpClient = httpFactory.CreateClient();
            var tokensUrl  = settings.WorkerBaseUrl + "/api/wallet/auth-tokens?wallet="
                           + Uri.EscapeDataString(walletKey);

            var resp = await httpClient.GetAsync(tokensUrl);
            if (!resp.IsSuccessStatusCode)
                return;

            var data = await resp.Content.ReadFromJsonAsync<WorkerAuthListResponse>();
            if (data?.Tokens is null)
                return;

            var existing = await db.WalletAuthTokens
                .Where(t => t.WalletId == wallet.WalletId)
                .ToListAsync();
            // Keyed by AuthToken so each worker token finds its stored row; two stored rows with
            // the same token make ToDictionary throw, which ends the sync.
            var byToken = existing.ToDictionary(t => t.AuthToken, t => t);

            foreach (var tokenDto in data.Tokens)
            {
                if (string.IsNullOrEmpty(tokenDto.AuthCompact)) continue;
                // Only stored tokens are updated: worker tokens without a row are skipped and
                // nothing is inserted, while stored rows missing from the worker list keep their
                // values.
                if (!byToken.TryGetValue(tokenDto.AuthCompact, out var entry)) continue;

                // Lists are stored comma-joined, e.g. ["a","b"] becomes "a,b"; a null list becomes
                // an empty string.
                entry.Sites            = string.Join(',', tokenDto.Sites ?? new List<string>());
                entry.ServiceTypes     = string.Join(',', tokenDto.ServiceTypes ?? new List<string>());
                // Worker times are Unix milliseconds converted to UTC; null clears the stored
                // value.
                entry.ExpiresAt        = tokenDto.ExpiresAt.HasValue
                                            ? DateTimeOffset.FromUnixTimeMilliseconds(tokenDto.ExpiresAt.Value).UtcDateTime
                                            : null;
                entry.DailyCap         = tokenDto.DailyCap;
                entry.MonthlyCap       = tokenDto.MonthlyCap;
                entry.DayEpoch         = tokenDto.DayEpoch;
                // Missing spend counters default to zero; caps and epochs are copied as given,
                // including nulls.
                entry.DaySpent         = tokenDto.DaySpent ?? 0m;
                entry.MonthEpoch       = tokenDto.MonthEpoch;
                entry.MonthSpent       = tokenDto.MonthSpent ?? 0m;
                entry.TotalSpent       = tokenDto.TotalSpent ?? 0m;
                entry.TotalTransactions = tokenDto.TotalTransactions ?? 0;
                entry.RevokedAt        = tokenDto.RevokedAt.HasValue
                                            ? DateTimeOffset.FromUnixTimeMilliseconds(tokenDto.RevokedAt.Value).UtcDateTime
                                            : null;
            }

            await db.SaveChangesAsync();
        }
        catch { }
    }
}
