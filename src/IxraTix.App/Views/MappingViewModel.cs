/*
 * Presents a KeyMapping to WPF views. Display strings are computed on each read from the wrapped
 * mapping, and editable properties read and write straight through to it. Nothing here raises
 * change notifications, so a view sees new display text only when it reads the property again.
 */
using IxraTix.Core.Models;
using System.Linq;

namespace IxraTix.App.Views;

/// <summary>
/// ViewModel wrapper for KeyMapping to support WPF data binding.
/// </summary>
public class MappingViewModel
{
    private readonly KeyMapping _mapping;

    public MappingViewModel(KeyMapping mapping)
    {
        _mapping = mapping;
    }

    public string Id => _mapping.Id;

    /// <summary>
    /// Keyboard triggers show the key's enum name. Any other trigger type is treated as a mouse
    /// trigger.
    /// </summary>
    public string TriggerDisplay => _mapping.TriggerType == Core.Models.TriggerType.Keyboard
        ? _mapping.TriggerKey.ToString()
        : GetMouseButtonDisplay(_mapping.TriggerMouseButton);

    /// <summary>
    /// A null or unlisted button shows "Unknown"; XButton1 and XButton2 are shown as "Mouse 4"
    /// and "Mouse 5".
    /// </summary>
    private static string GetMouseButtonDisplay(Core.Interfaces.MouseButton? button)
    {
        return button switch
        {
            Core.Interfaces.MouseButton.Left => "Left Click",
            Core.Interfaces.MouseButton.Right => "Right Click",
            Core.Interfaces.MouseButton.Middle => "Middle Click",
            Core.Interfaces.MouseButton.XButton1 => "Mouse 4",
            Core.Interfaces.MouseButton.XButton2 => "Mouse 5",
            _ => "Unknown"
        };
    }

    public string HapticPattern
    {
        get => _mapping.HapticPattern;
        set => _mapping.HapticPattern = value;
    }

    public string HapticPatternDisplay
    {
        get
        {
            var pattern = Core.Models.HapticPatterns.GetByName(_mapping.HapticPattern);
            // A name that matches no known pattern is shown as stored; for example, "Foo" displays
            // as "Foo".
            return pattern?.DisplayName ?? _mapping.HapticPattern;
        }
    }

    /// <summary>
    /// A null modifier, or one equal to the enum's default value, shows "None".
    /// </summary>
    public string ModifierDisplay => _mapping.RequiredModifier is { } modifier && modifier != default
        ? modifier.ToString()
        : "None";

    /// <summary>
    /// For example, a CooldownMs of 150 reads "150ms".
    /// </summary>
    public string CooldownDisplay => $"{_mapping.CooldownMs}ms";

    public Core.Interfaces.VirtualKey? RequiredModifier
    {
        get => _mapping.RequiredModifier;
        set => _mapping.RequiredModifier = value;
    }

    public int CooldownMs
    {
        get => _mapping.CooldownMs;
        set => _mapping.CooldownMs = value;
    }

    public bool TriggerOnHold
    {
        get => _mapping.TriggerOnHold;
        set => _mapping.TriggerOnHold = value;
    }

    /// <summary>
    /// Builds new items from the pattern list on every read.
    /// </summary>
    public IEnumerable<HapticPatternItem> HapticPatterns =>
        Core.Models.HapticPatterns.All.Select(p => new HapticPatternItem { Name = p.Name, DisplayName = p.DisplayName });

    /// <summary>
    /// "None" here matches ModifierDisplay's text for no modifier.
    /// </summary>
    public IEnumerable<string> ModifierKeys => new[] { "None", "Shift", "Control", "Alt", "LButton", "RButton" };
}

public class HapticPatternItem
{
    public string Name { get; set; } = "";
    public string DisplayName { get; set; } = "";
}
