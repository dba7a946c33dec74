/*
 * Gives Entity Framework access to two tables: wallets and the auth tokens stored for them.
 */
using BitcashService.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace BitcashService.Data;

public class BitcashDbContext(DbContextOptions<BitcashDbContext> options) : DbContext(options)
{
    public DbSet<Wallet> Wallets => Set<Wallet>();
    public DbSet<WalletAuthToken> WalletAuthTokens => Set<WalletAuthToken>();
}
