/*
 * Describes one trigger rule: a keyboard key or mouse button, the pattern name it fires, a
 * cooldown, an optional required modifier, and whether holding the input repeats the pattern.
 */
using IxraTix.Core.Interfaces;

namespace IxraTix.Core.Models;

public class KeyMapping
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public TriggerType TriggerType { get; set; }
    public VirtualKey TriggerKey { get; set; }
    public MouseButton? TriggerMouseButton { get; set; }
    public string HapticPattern { get; set; } = "sharp_collision";
    public int CooldownMs { get; set; }
    public VirtualKey? RequiredModifier { get; set; }
    public bool TriggerOnHold { get; set; }
    /// <summary>
    /// Delay between repeats, used only when TriggerOnHold is set.
    /// </summary>
    public int HoldRepeatIntervalMs { get; set; } = 100;
}
