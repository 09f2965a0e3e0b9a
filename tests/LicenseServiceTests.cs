using IxraTix.Core.Configuration;
using IxraTix.Core.Interfaces;
using IxraTix.Licensing;
using IxraTix.Stubs;
using Microsoft.AspNetCore.Builder;

namespace IxraTix.Tests;

public class LicenseServiceTests : IAsyncLifetime
{
    private readonly string _apiUrl = $"http://localhost:{StandIns.FreePort()}";
    private WebApplication? _licenseApi;

    public async Task InitializeAsync()
    {
        _licenseApi = new LicenseApiStub().Build(_apiUrl);
        await _licenseApi.StartAsync();
    }

    public async Task DisposeAsync() => await _licenseApi!.DisposeAsync();

    private static LicenseService Service(string apiUrl) =>
        new(new AppSettings { LicenseApiUrl = apiUrl, ClientHmacSecret = "test-secret" }, "test-machine", "Test PC");

    [Fact]
    public async Task InitializeEndsInTrialExpiredWithHapticsOff()
    {
        var service = Service(_apiUrl);
        var states = new List<LicenseState>();
        service.StateChanged += (_, e) => states.Add(e.NewState);

        await service.InitializeAsync();

        Assert.Equal(LicenseState.TrialExpired, service.CurrentState);
        Assert.False(service.IsHapticAllowed);
        // Only the final state is raised, with no intermediate state on the way.
        Assert.Equal(new[] { LicenseState.TrialExpired }, states);
    }

    [Fact]
    public async Task MalformedKeyIsRefusedBeforeAnyRequest()
    {
        // Nothing listens there, so a request would end in the network error instead.
        var service = Service($"http://localhost:{StandIns.FreePort()}");

        var result = await service.ActivateAsync("GHPTC-1234");

        Assert.False(result.Success);
        // StartsWith leaves room for more detail after the fixed opening.
        Assert.StartsWith("Invalid license key format.", result.Error);
    }

    [Fact]
    public async Task WellFormedKeyIsRefusedByTheApi()
    {
        var service = Service(_apiUrl);

        // The surrounding spaces must be trimmed before the format check, since the result is the
        // API's refusal and not the format error.
        var result = await service.ActivateAsync(" GHPTC-ABCD-EFGH-1234-WXYZ ");

        Assert.False(result.Success);
        Assert.Equal("Invalid license key. Please check and try again.", result.Error);
        // A refused key must leave neither a licensed state nor a stored key.
        Assert.NotEqual(LicenseState.Licensed, service.CurrentState);
        Assert.Null(service.ActiveLicenseKey);
    }

    [Fact]
    public async Task TransferIsRefused()
    {
        var service = Service(_apiUrl);

        var result = await service.TransferLicenseAsync("GHPTC-ABCD-EFGH-1234-WXYZ");

        Assert.False(result.Success);
        Assert.False(string.IsNullOrEmpty(result.Error));
        Assert.False(service.IsHapticAllowed);
    }

    [Fact]
    public async Task UnreachableApiEndsInTrialExpired()
    {
        // An unreachable API lands in the same state as a reachable one that grants nothing.
        var service = Service($"http://localhost:{StandIns.FreePort()}");

        await service.InitializeAsync();

        Assert.Equal(LicenseState.TrialExpired, service.CurrentState);
        Assert.False(service.IsHapticAllowed);
    }
}
