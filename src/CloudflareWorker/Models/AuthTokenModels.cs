using System.Collections.Generic;

namespace CloudflareWorker.Models;

/// <summary>
/// Request to create a new auth token.
/// </summary>
/// <param name="Label">Free-form description.</param>
/// <param name="Sites">Site IDs this token may use.</param>
/// <param name="ServiceTypes">Service types this token may use.</param>
/// <param name="ExpiresAt">Expiration timestamp (null = never).</param>
/// <param name="DailyCap">Daily spend cap.</param>
/// <param name="MonthlyCap">Monthly spend cap.</param>
internal record CreateAuthTokenRequest(
    string Label,
    List<string>? Sites,
    List<string>? ServiceTypes,
    long? ExpiresAt,
    decimal DailyCap,
    decimal MonthlyCap
);

/// <summary>
/// Request to update mutable fields of an auth token.
/// </summary>
/// <param name="Label">New label.</param>
/// <param name="Sites">New allow-list for sites.</param>
/// <param name="ServiceTypes">New allow-list for service types.</param>
/// <param name="ExpiresAt">New expiration.</param>
/// <param name="ClearExpiration">Whether to remove the expiration.</param>
/// <param name="DailyCap">New daily spend cap.</param>
/// <param name="MonthlyCap">New monthly spend cap.</param>
internal record UpdateAuthTokenRequest(
    string? Label = null,
    List<string>? Sites = null,
    List<string>? ServiceTypes = null,
    long? ExpiresAt = null,
    bool? ClearExpiration = null,
    decimal? DailyCap = null,
    decimal? MonthlyCap = null
);

/// <summary>
/// Full token info returned by admin endpoints.
/// </summary>
/// <param name="AuthCompact">The token value.</param>
/// <param name="Label">Human-readable description.</param>
/// <param name="Sites">Site ID allowlist.</param>
/// <param name="ServiceTypes">Service type allowlist.</param>
/// <param name="ExpiresAt">Expiration timestamp (null means never).</param>
/// <param name="DailyCap">Daily spend cap for this token.</param>
/// <param name="MonthlyCap">Monthly spend cap for this token.</param>
/// <param name="CreatedAt">Creation timestamp.</param>
/// <param name="RevokedAt">Revocation timestamp (null if not revoked).</param>
/// <param name="DaySpent">Amount spent in the current day.</param>
/// <param name="DayEpoch">Last known day epoch for spend tracking.</param>
/// <param name="MonthSpent">Amount spent in the current month.</param>
/// <param name="MonthEpoch">Last known month epoch for spend tracking.</param>
/// <param name="TotalSpent">Cumulative spend.</param>
/// <param name="TotalTransactions">Total number of transactions processed.</param>
internal record WorkerAuthTokenDto(
    string AuthCompact,
    string Label,
    List<string>? Sites,
    List<string>? ServiceTypes,
    long? ExpiresAt,
    decimal DailyCap,
    decimal MonthlyCap,
    long CreatedAt,
    long? RevokedAt,
    decimal? DaySpent,
    string? DayEpoch,
    decimal? MonthSpent,
    string? MonthEpoch,
    decimal? TotalSpent,
    int? TotalTransactions
);
