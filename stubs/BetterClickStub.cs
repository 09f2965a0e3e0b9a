// Stand-in for the BetterClick helper's local API, which BetterClickBlocklistManager calls to
// block and unblock a game. It keeps the set of blocked apps in memory and prints it on each change.
namespace IxraTix.Stubs;

public class BetterClickStub
{
    private readonly HashSet<string> _blockedApps = new();

    /// <summary>
    /// A copy of the blocked apps.
    /// </summary>
    public IReadOnlyCollection<string> BlockedApps
    {
        get { lock (_blockedApps) { return _blockedApps.ToList(); } }
    }

    public WebApplication Build(string url)
    {
        var app = StubHost.Create(url);
        app.MapPost("/blocked-apps/add", (BlockedAppRequest request) => Change("add", set => set.Add(request.Value)));
        app.MapPost("/blocked-apps/remove", (BlockedAppRequest request) => Change("remove", set => set.Remove(request.Value)));
        return app;
    }

    private IResult Change(string action, Func<HashSet<string>, bool> change)
    {
        lock (_blockedApps)
        {
            change(_blockedApps);
            Console.WriteLine($"betterclick: {action} -> blocked apps [{string.Join(", ", _blockedApps)}]");
            return Results.Ok(new { success = true });
        }
    }

    public record BlockedAppRequest(string Value);
}
