using IxraTix.Core.Configuration;

namespace IxraTix.Tests;

public class AppSettingsTests
{
    private static AppSettings LoadWith(string port)
    {
        Environment.SetEnvironmentVariable("LICENSE_API_URL", "http://localhost:47480");
        Environment.SetEnvironmentVariable("PLUGIN_HTTP_PORT", port);
        Environment.SetEnvironmentVariable("WINDOW_POLL_INTERVAL_MS", "250");
        try
        {
            return AppSettings.LoadFromEnvironment();
        }
        finally
        {
            Environment.SetEnvironmentVariable("LICENSE_API_URL", null);
            Environment.SetEnvironmentVariable("PLUGIN_HTTP_PORT", null);
            Environment.SetEnvironmentVariable("WINDOW_POLL_INTERVAL_MS", null);
        }
    }

    [Fact]
    public void VariablesAreRead()
    {
        var settings = LoadWith("48000");

        Assert.Equal("http://localhost:47480", settings.LicenseApiUrl);
        Assert.Equal(48000, settings.HapticPluginPort);
        Assert.Equal(250, settings.WindowPollIntervalMs);
    }

    [Fact]
    public void UnparsablePortFallsBackToDefault()
    {
        Assert.Equal(47474, LoadWith("not-a-port").HapticPluginPort);
    }
}
