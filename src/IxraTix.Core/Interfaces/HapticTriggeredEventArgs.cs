/*
 * Carries the haptic pattern name to play, the mapping that produced it (may be null) and a UTC
 * timestamp that defaults to construction time.
 */
using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

public class HapticTriggeredEventArgs : EventArgs
{
    public string PatternName { get; init; } = string.Empty;
    public KeyMapping? Mapping { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
}
