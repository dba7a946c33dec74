/*
 * Holds one setting, the worker's base URL, empty by default.
 */
namespace BitcashService;

public class BitcashSettings
{
    public string WorkerBaseUrl { get; set; } = "";
}
