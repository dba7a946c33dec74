/*
 * Returns a wallet's stored key exactly as held, unchanged.
 */
using BitcashService.Data.Entities;

namespace BitcashService.Services;

public class WalletSyncService
{
    public string RevealWalletKey(Wallet wallet) => wallet.WalletKey;
}
