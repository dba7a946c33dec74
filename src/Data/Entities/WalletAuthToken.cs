namespace BitcashService.Data.Entities;

/// <summary>
/// A spending auth token stored for a wallet; AuthTokenSync refreshes it from the worker.
/// </summary>
public class WalletAuthToken
{
    public int Id { get; set; }
    public int WalletId { get; set; }
    public string AuthToken { get; set; } = "";
    public string Sites { get; set; } = "";
    public string ServiceTypes { get; set; } = "";
    public DateTime? ExpiresAt { get; set; }
    public DateTime? RevokedAt { get; set; }
    public decimal DailyCap { get; set; }
    public decimal MonthlyCap { get; set; }
    public decimal DaySpent { get; set; }
    public string? DayEpoch { get; set; }
    public decimal MonthSpent { get; set; }
    public string? MonthEpoch { get; set; }
    public decimal TotalSpent { get; set; }
    public int TotalTransactions { get; set; }
}
