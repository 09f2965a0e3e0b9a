/*
 * Describes an application state change as optional before and after snapshots plus a change kind.
 */
using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

public class StateChangedEventArgs : EventArgs
{
    public AppState? PreviousState { get; init; }
    public AppState? NewState { get; init; }
    public StateChangeType ChangeType { get; init; }
}
