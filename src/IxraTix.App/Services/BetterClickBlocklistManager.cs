using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace IxraTix.App.Services;

/// <summary>
/// Manages the BetterClick blocklist via BetterClick's local HTTP API.
/// BetterClick must be running with API enabled on port 8766.
/// </summary>
public static class BetterClickBlocklistManager
{
    private const string BetterClickApiUrl = "http://localhost:8766";

    public static void AddToBlocklist(string identifier)
    {
        // Null or empty identifiers send no request.
        if (string.IsNullOrEmpty(identifier)) return;
        // Returns before the request completes; PostAsync handles its own failures, so callers
        // never see errors.
        PostAsync("/blocked-apps/add", identifier);
    }

    public static void RemoveFromBlocklist(string identifier)
    {
        if (string.IsNullOrEmpty(identifier)) return;
        PostAsync("/blocked-apps/remove", identifier);
    }

    private static async Task PostAsync(string endpoint, string identifier)
    {
        try
        {
            // Two seconds bounds each request when the helper is slow or absent.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            // Body is a JSON object with the identifier under "value".
            var content = new StringContent(
                JsonSerializer.Serialize(new { value = identifier }),
                Encoding.UTF8,
                "application/json");

            await client.PostAsync($"{BetterClickApiUrl}{endpoint}", content);
        }
        catch
        {
            // BetterClick not running or API not enabled - silently ignore
        }
    }
}
