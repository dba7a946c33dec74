namespace BitcashService.Data.Entities;

public class Wallet
{
    public int WalletId { get; set; }

    /// <summary>
    /// The key the worker knows this wallet by.
    /// </summary>
    public string WalletKey { get; set; } = "";
}
