using System.Reflection;

namespace IxraTix.Core.Services;

public class UpdateService
{
    public static string CurrentVersion =>
        Assembly.GetEntryAssembly()?.GetName().Version is { } v
            ? $"{v.Major}.{v.Minor}.{v.Build}"
            : "1.0.0";
}
