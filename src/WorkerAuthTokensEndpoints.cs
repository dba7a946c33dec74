/*
 * Records for the JSON bodies the worker returns from its auth token calls: creation, a
 * single-token change, and a token list.
 */
using System.Net.Http.Json;
using BitcashService.Data.Entities;
using CloudflareWorker.Models;
using Microsoft.EntityFrameworkCore;

record WorkerAuthCreateResponse(
    bool Success,
    string AuthToken,
    bool WasFirst,
    decimal Fee,
    decimal Balance,
    int Count,
    WorkerAuthTokenDto Token
);

record WorkerAuthMutateResponse(
    bool Success,
    WorkerAuthTokenDto Token
);

/// <summary>
/// The background sync in Program reads only Tokens.
/// </summary>
record WorkerAuthListResponse(
    List<WorkerAuthTokenDto> Tokens,
    int Count
);
