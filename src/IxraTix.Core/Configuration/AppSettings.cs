/*
 * Holds the program's runtime settings, each with a built-in default, and builds them from process
 * environment variables. When a variable is unset, LoadFromEnvironment uses the same default as
 * the matching property initializer.
 */
namespace IxraTix.Core.Configuration;

public class AppSettings
{
    public string SupabaseUrl { get; set; } = string.Empty;
    public string SupabaseAnonKey { get; set; } = string.Empty;
    public string LicenseApiUrl { get; set; } = string.Empty;
    public string ClientHmacSecret { get; set; } = string.Empty;
    public int HapticPluginPort { get; set; } = 47474;
    public int WindowPollIntervalMs { get; set; } = 100;
    public string PurchaseUrl { get; set; } = "https://store.example/#pricing";
    public string SupportUrl { get; set; } = "https://store.example/support";
    public bool DebugMode { get; set; }

    /// <summary>
    /// String settings take the variable's value as it is, even when it is empty, and fall back
    /// only when it is unset. Numeric settings also fall back when the text is not an integer, so
    /// PLUGIN_HTTP_PORT=abc gives 47474. DebugMode is true only for text that bool.TryParse reads
    /// as true, such as "True".
    /// </summary>
    public static AppSettings LoadFromEnvironment()
    {
        return new AppSettings
        {
            SupabaseUrl = Environment.GetEnvironmentVariable("SUPABASE_URL") ?? string.Empty,
            SupabaseAnonKey = Environment.GetEnvironmentVariable("SUPABASE_ANON_KEY") ?? string.Empty,
            LicenseApiUrl = Environment.GetEnvironmentVariable("LICENSE_API_URL") ?? string.Empty,
            ClientHmacSecret = Environment.GetEnvironmentVariable("CLIENT_HMAC_SECRET") ?? string.Empty,
            HapticPluginPort = int.TryParse(Environment.GetEnvironmentVariable("PLUGIN_HTTP_PORT"), out var port) ? port : 47474,
            WindowPollIntervalMs = int.TryParse(Environment.GetEnvironmentVariable("WINDOW_POLL_INTERVAL_MS"), out var interval) ? interval : 100,
            PurchaseUrl = Environment.GetEnvironmentVariable("PURCHASE_URL") ?? "https://store.example/#pricing",
            SupportUrl = Environment.GetEnvironmentVariable("SUPPORT_URL") ?? "https://store.example/support",
            DebugMode = bool.TryParse(Environment.GetEnvironmentVariable("DEBUG_MODE"), out var debug) && debug
        };
    }
}
