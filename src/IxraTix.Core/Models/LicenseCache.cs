/*
 * Record of the last known license check: its status and time, trial days left, the machine id, an
 * optional key and a run of consecutive failures.
 */
using IxraTix.Core.Interfaces;

namespace IxraTix.Core.Models;

public class LicenseCache
{
    public LicenseState CachedStatus { get; set; }
    public DateTime LastValidatedAt { get; set; }
    public int TrialDaysRemaining { get; set; }
    public string MachineId { get; set; } = string.Empty;
    public string? LicenseKey { get; set; }
    public int ConsecutiveFailures { get; set; }
}
