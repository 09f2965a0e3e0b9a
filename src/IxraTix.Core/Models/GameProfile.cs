/*
 * Describes a per-game profile: the executable it matches, its key mappings, an enable flag and
 * timestamps, with a fresh GUID string as the Id of each new instance.
 */
namespace IxraTix.Core.Models;

public class GameProfile
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string DisplayName { get; set; } = string.Empty;
    public string ExecutablePath { get; set; } = string.Empty;
    public string ProcessName { get; set; } = string.Empty;
    public List<KeyMapping> Mappings { get; set; } = new();
    public bool IsEnabled { get; set; } = true;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public bool BlockBetterClick { get; set; } = false;

    /// <summary>
    /// Gives the lowercase file name without its extension. Backslashes become forward slashes
    /// first, so Windows paths split on any platform. Example: "C:\Games\Foo.EXE" becomes
    /// "C:/Games/Foo.EXE", then "Foo", then "foo". Null or empty input gives an empty string.
    /// </summary>
    public static string ExtractProcessName(string exePath)
    {
        if (string.IsNullOrEmpty(exePath))
            return string.Empty;

        return Path.GetFileNameWithoutExtension(exePath.Replace('\\', '/')).ToLowerInvariant();
    }
}
