// Stand-in for the remote worker, which can't be had here. It serves the one route the service
// asks, GET /api/wallet/auth-tokens?wallet=<wallet key>, from a JSON file that maps wallet keys
// to arrays of token objects (setting TokensFile, default tokens.json), read on each request.
using System.Text.Json;

var app = WebApplication.Create(args);
var tokensFile = app.Configuration["TokensFile"] ?? "tokens.json";

app.MapGet("/api/wallet/auth-tokens", (string wallet) =>
{
    var store = JsonSerializer.Deserialize<Dictionary<string, JsonElement[]>>(File.ReadAllText(tokensFile))!;
    return store.TryGetValue(wallet, out var tokens)
        ? Results.Ok(new { tokens, count = tokens.Length })
        : Results.NotFound();
});

app.Run();
