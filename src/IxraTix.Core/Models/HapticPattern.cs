/*
 * Defines a haptic pattern record and a fixed catalogue of seven patterns. Name is the identifier
 * that key mappings store and that trigger events carry; DisplayName and Description are the
 * human-readable text.
 */
namespace IxraTix.Core.Models;

public class HapticPattern
{
    public string Name { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public HapticCategory Category { get; init; }
}

public static class HapticPatterns
{
    /// <summary>
    /// Display names often differ from Name, so a mapping that stores "damp_state_change" is shown
    /// as "Jump". The KeyMapping default, "sharp_collision", is the first entry.
    /// </summary>
    public static readonly IReadOnlyList<HapticPattern> All = new List<HapticPattern>
    {
        new() { Name = "sharp_collision", DisplayName = "Recoil 1", Description = "High-intensity impact", Category = HapticCategory.Collision },
        new() { Name = "sharp_state_change", DisplayName = "Recoil 2", Description = "High-intensity impact - longer", Category = HapticCategory.StateChange },
        new() { Name = "subtle_collision", DisplayName = "Movement 1", Description = "Low-intensity", Category = HapticCategory.Collision },
        new() { Name = "damp_collision", DisplayName = "Movement 2", Description = "Medium impact", Category = HapticCategory.Collision },
        new() { Name = "damp_state_change", DisplayName = "Jump", Description = "Soft double tap", Category = HapticCategory.StateChange },
        new() { Name = "wave", DisplayName = "Interact 1", Description = "Wave pattern", Category = HapticCategory.Pattern },
        new() { Name = "knock", DisplayName = "Interact 2", Description = "Triple knock", Category = HapticCategory.Pattern }
    };

    /// <summary>
    /// Uses ordinal, case-sensitive equality, so "Wave" finds nothing. An unknown or null name
    /// returns null.
    /// </summary>
    public static HapticPattern? GetByName(string name)
    {
        return All.FirstOrDefault(p => p.Name == name);
    }
}
