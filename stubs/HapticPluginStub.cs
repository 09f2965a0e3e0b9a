// Stand-in for the haptic device's local plugin, the HTTP service that HapticHttpClient calls.
// It drives no device: it answers the status call and prints each pattern it is asked to play.
using System.Collections.Concurrent;

namespace IxraTix.Stubs;

public class HapticPluginStub
{
    /// <summary>
    /// The patterns played so far, in order.
    /// </summary>
    public ConcurrentQueue<string> PlayedPatterns { get; } = new();

    public WebApplication Build(string url)
    {
        var app = StubHost.Create(url);

        app.MapGet("/status", () =>
        {
            Console.WriteLine("plugin: GET /status");
            return Results.Json(new { status = "ready", pluginName = "Haptic plugin stand-in", version = "1.0.0" });
        });

        app.MapPost("/trigger", (TriggerRequest? request) =>
        {
            if (string.IsNullOrEmpty(request?.Pattern))
            {
                Console.WriteLine("plugin: POST /trigger without a pattern -> 400");
                return Results.BadRequest(new { error = "pattern is required" });
            }

            PlayedPatterns.Enqueue(request.Pattern);
            Console.WriteLine($"plugin: plays {request.Pattern}");
            return Results.Ok();
        });

        return app;
    }

    public record TriggerRequest(string? Pattern);
}
