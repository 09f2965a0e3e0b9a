/*
 * Pairs a profile, which is null when the active profile is cleared, with the kind of change made.
 */
using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

public class ProfileChangedEventArgs : EventArgs
{
    public GameProfile? Profile { get; init; }
    public ProfileChangeType ChangeType { get; init; }
}
