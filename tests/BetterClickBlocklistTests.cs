using IxraTix.App.Services;
using IxraTix.Stubs;
using Microsoft.AspNetCore.Builder;

namespace IxraTix.Tests;

public class BetterClickBlocklistTests : IAsyncLifetime
{
    private readonly BetterClickStub _betterClick = new();
    private WebApplication? _app;

    public async Task InitializeAsync()
    {
        // BetterClickBlocklistManager always calls the helper's own port.
        _app = _betterClick.Build("http://localhost:8766");
        await _app.StartAsync();
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();

    [Fact]
    public async Task AddAndRemoveReachTheHelperAndEmptyNamesSendNothing()
    {
        BetterClickBlocklistManager.AddToBlocklist("");
        BetterClickBlocklistManager.AddToBlocklist("shooter");
        Assert.True(await StandIns.EventuallyAsync(() => _betterClick.BlockedApps.Contains("shooter")));

        BetterClickBlocklistManager.RemoveFromBlocklist("");
        BetterClickBlocklistManager.RemoveFromBlocklist("shooter");
        Assert.True(await StandIns.EventuallyAsync(() => _betterClick.BlockedApps.Count == 0));

        // An empty name would have been added as an entry of its own.
        await Task.Delay(200);
        Assert.Empty(_betterClick.BlockedApps);
    }
}
