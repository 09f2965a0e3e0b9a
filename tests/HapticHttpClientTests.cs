using IxraTix.Core.Interfaces;
using IxraTix.IPC;
using IxraTix.Stubs;

namespace IxraTix.Tests;

public class HapticHttpClientTests
{
    private readonly int _port = StandIns.FreePort();
    private readonly HapticPluginStub _plugin = new();

    [Fact]
    public async Task TriggerSendsThePatternThatThePluginPlays()
    {
        await using var app = _plugin.Build($"http://localhost:{_port}");
        await app.StartAsync();
        using var client = new HapticHttpClient(_port);

        Assert.True(await client.TriggerHapticAsync("damp_collision"));

        Assert.Equal(new[] { "damp_collision" }, _plugin.PlayedPatterns);
    }

    [Fact]
    public async Task StatusIsReadAndConnectionChangesAreRaisedOnce()
    {
        using var client = new HapticHttpClient(_port);
        var changes = new List<ConnectionStateChangedEventArgs>();
        // The handler locks in case the event is raised on a thread other than the test's.
        client.ConnectionStateChanged += (_, e) => { lock (changes) changes.Add(e); };
        var app = _plugin.Build($"http://localhost:{_port}");
        await app.StartAsync();

        Assert.True(await client.IsPluginAvailableAsync());
        var status = await client.GetPluginStatusAsync();

        Assert.Equal("ready", status?.Status);
        Assert.False(string.IsNullOrEmpty(status?.PluginName));
        Assert.False(string.IsNullOrEmpty(status?.Version));
        Assert.True(client.IsConnected);
        Assert.True(Assert.Single(changes).IsConnected);

        await app.DisposeAsync();
        Assert.False(await client.IsPluginAvailableAsync());
        Assert.False(client.IsConnected);
        // Availability and status were both read while connected, yet only one connected change
        // was raised.
        Assert.Equal(2, changes.Count);
        Assert.NotNull(changes[1].ErrorMessage);
    }

    [Fact]
    public async Task NothingListeningReportsNotAvailable()
    {
        using var client = new HapticHttpClient(_port);

        Assert.False(await client.TriggerHapticAsync("wave"));
        Assert.False(await client.IsPluginAvailableAsync());
        Assert.Null(await client.GetPluginStatusAsync());
        Assert.False(client.IsConnected);
    }
}
