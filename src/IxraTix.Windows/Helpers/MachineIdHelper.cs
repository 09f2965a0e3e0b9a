using Microsoft.Win32;

namespace IxraTix.Windows.Helpers;

/// <summary>
/// Identifies this Windows installation to the license API.
/// </summary>
public static class MachineIdHelper
{
    /// <summary>
    /// The MachineGuid that Windows keeps under HKLM\SOFTWARE\Microsoft\Cryptography, read from the
    /// 64-bit view so a 32-bit process gets the same value; the machine name where it cannot be read.
    /// </summary>
    public static string GetMachineId()
    {
        try
        {
            using var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var key = hive.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            if (key?.GetValue("MachineGuid") is string machineGuid && machineGuid.Length > 0)
                return machineGuid;
        }
        catch
        {
            // Registry not readable; fall back to the machine name below.
        }

        return Environment.MachineName;
    }

    /// <summary>
    /// The name the license API shows for this machine (machine_friendly_name).
    /// </summary>
    public static string GetDeviceName() => Environment.MachineName;
}
