/*
 * Result and event types for license operations: a state transition that keeps both states, and
 * activation and transfer outcomes. Each outcome pairs a success flag with an optional error and
 * one extra detail, a machine name or a transfer count.
 */
using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

public class LicenseStateChangedEventArgs : EventArgs
{
    public LicenseState PreviousState { get; init; }
    public LicenseState NewState { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
}

public class ActivationResult
{
    public bool Success { get; init; }
    public string? Error { get; init; }
    public string? ConflictingMachineName { get; init; }
}

public class TransferResult
{
    public bool Success { get; init; }
    public string? Error { get; init; }
    public int TransfersRemaining { get; init; }
}
