// Starts the three stand-ins of this folder on this machine, each on its own localhost URL:
// the haptic plugin (PLUGIN_HTTP_PORT, 47474 by default), the BetterClick helper (8766) and the
// license API (47480; point LICENSE_API_URL at http://localhost:47480).
using IxraTix.Stubs;

var pluginPort = Environment.GetEnvironmentVariable("PLUGIN_HTTP_PORT") ?? "47474";
var plugin = new HapticPluginStub().Build($"http://localhost:{pluginPort}");
var betterClick = new BetterClickStub().Build("http://localhost:8766");
var license = new LicenseApiStub().Build("http://localhost:47480");

await Task.WhenAll(plugin.RunAsync(), betterClick.RunAsync(), license.RunAsync());

namespace IxraTix.Stubs
{
    internal static class StubHost
    {
        /// <summary>
        /// A bare web host on one URL; framework logging is off so each stand-in prints only its
        /// own line per request.
        /// </summary>
        public static WebApplication Create(string url)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            return builder.Build();
        }
    }
}
