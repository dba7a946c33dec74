using BitcashService.Data;

namespace DatabaseSetup;

public static class SchemaSetup
{
    /// <summary>
    /// Creates the database and its tables when they don't exist yet.
    /// </summary>
    public static void EnsureCreated(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        scope.ServiceProvider.GetRequiredService<BitcashDbContext>().Database.EnsureCreated();
    }
}
