using System.Net;
using System.Net.Sockets;

namespace IxraTix.Tests;

/// <summary>
/// Helpers for tests that run the stand-ins from stubs/ in this process.
/// </summary>
internal static class StandIns
{
    /// <summary>
    /// A localhost port that nothing listens on.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Polls until the condition holds, for at most five seconds.
    /// </summary>
    public static async Task<bool> EventuallyAsync(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        return condition();
    }
}
