/*
 * Keeps the in-memory list of game profiles, persists it as indented JSON, tracks the active
 * profile and finds the profile for a running executable. Every read and write of the list and the
 * active profile happens under one lock. Create, update and delete each save the whole list before
 * raising ProfilesChanged, outside the lock. Changing the active profile raises
 * ActiveProfileChanged but saves nothing. The list is empty until LoadProfiles runs, so a save
 * before that writes an empty list over the file.
 */
using System.Text.Json;
using IxraTix.Core.Interfaces;
using IxraTix.Core.Models;

namespace IxraTix.Core.Services;

public class ProfileManager : IProfileManager
{
    private readonly string _profilesPath;
    private readonly object _lock = new();
    private List<GameProfile> _profiles = new();
    private GameProfile? _activeProfile;
    /// <summary>
    /// Cleared after the first save that follows a failed load, so later saves overwrite the file
    /// without copying it.
    /// </summary>
    private bool _keepUnreadFile;

    public event EventHandler<ProfileChangedEventArgs>? ProfilesChanged;
    public event EventHandler<ProfileChangedEventArgs>? ActiveProfileChanged;

    public IReadOnlyList<GameProfile> Profiles
    {
        get
        {
            // Returns a copy of the list, so callers can enumerate it while profiles change. The
            // GameProfile objects themselves are shared, not copied.
            lock (_lock) { return _profiles.ToList().AsReadOnly(); }
        }
    }

    public GameProfile? ActiveProfile
    {
        get
        {
            lock (_lock) { return _activeProfile; }
        }
    }

    public ProfileManager(string? profilesPath = null)
    {
        // Using the default path creates its directory as a side effect.
        _profilesPath = profilesPath ?? GetDefaultProfilesPath();
    }

    private static string GetDefaultProfilesPath()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var ixraTixPath = Path.Combine(appData, "IxraTix");
        Directory.CreateDirectory(ixraTixPath);
        return Path.Combine(ixraTixPath, "profiles.json");
    }

    public void LoadProfiles()
    {
        lock (_lock)
        {
            if (!File.Exists(_profilesPath))
            {
                _profiles = new List<GameProfile>();
                return;
            }

            // A missing, empty, null-literal or unreadable file all yield an empty list rather
            // than an exception. An unreadable file is kept as profiles.json.bak at the next save.
            try
            {
                var json = File.ReadAllText(_profilesPath);
                _profiles = JsonSerializer.Deserialize<List<GameProfile>>(json) ?? new List<GameProfile>();
            }
            catch
            {
                _profiles = new List<GameProfile>();
                _keepUnreadFile = true;
            }
        }
    }

    public void SaveProfiles()
    {
        lock (_lock)
        {
            // Serializing before touching the disk means a serialization failure leaves the file
            // and the backup flag unchanged.
            var options = new JsonSerializerOptions { WriteIndented = true };
            var json = JsonSerializer.Serialize(_profiles, options);
            if (_keepUnreadFile && File.Exists(_profilesPath))
                File.Copy(_profilesPath, _profilesPath + ".bak", overwrite: true);
            _keepUnreadFile = false;
            File.WriteAllText(_profilesPath, json);
        }
    }

    /// <summary>
    /// The profile, with a new GUID Id and a derived ProcessName, is built outside the lock; only
    /// the list append needs the lock.
    /// </summary>
    public GameProfile CreateProfile(string exePath, string displayName)
    {
        var profile = new GameProfile
        {
            DisplayName = displayName,
            ExecutablePath = exePath,
            ProcessName = GameProfile.ExtractProcessName(exePath),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

        lock (_lock)
        {
            _profiles.Add(profile);
        }

        SaveProfiles();
        ProfilesChanged?.Invoke(this, new ProfileChangedEventArgs
        {
            Profile = profile,
            ChangeType = ProfileChangeType.Created
        });

        return profile;
    }

    public void UpdateProfile(GameProfile profile)
    {
        lock (_lock)
        {
            // Replaces the stored instance by Id. An unknown Id returns at once, with no save and
            // no event. UpdatedAt is stamped on the caller's object, which becomes the stored one.
            var index = _profiles.FindIndex(p => p.Id == profile.Id);
            if (index == -1) return;
            profile.UpdatedAt = DateTime.UtcNow;
            _profiles[index] = profile;
        }

        SaveProfiles();
        ProfilesChanged?.Invoke(this, new ProfileChangedEventArgs
        {
            Profile = profile,
            ChangeType = ProfileChangeType.Updated
        });
    }

    public void DeleteProfile(string profileId)
    {
        GameProfile? deleted;
        lock (_lock)
        {
            // The removed profile is kept so the event can carry it. RemoveAll drops every entry
            // that shares the Id, including duplicates loaded from the file.
            deleted = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (deleted == null) return;
            _profiles.RemoveAll(p => p.Id == profileId);

            if (_activeProfile?.Id == profileId)
            {
                _activeProfile = null;
            }
        }

        SaveProfiles();
        ProfilesChanged?.Invoke(this, new ProfileChangedEventArgs
        {
            Profile = deleted,
            ChangeType = ProfileChangeType.Deleted
        });
    }

    public void SetActiveProfile(string? profileId)
    {
        GameProfile? newActive = null;

        lock (_lock)
        {
            // A null Id clears the active profile, and so does an Id with no matching profile,
            // because newActive stays null.
            if (profileId != null)
            {
                newActive = _profiles.FirstOrDefault(p => p.Id == profileId);
            }

            // Compared by Id: re-activating the same profile, or clearing when nothing is active,
            // returns without an event. Otherwise the event reports Activated, or Deactivated with
            // a null Profile.
            if (_activeProfile?.Id == newActive?.Id) return;
            _activeProfile = newActive;
        }

        ActiveProfileChanged?.Invoke(this, new ProfileChangedEventArgs
        {
            Profile = newActive,
            ChangeType = newActive != null ? ProfileChangeType.Activated : ProfileChangeType.Deactivated
        });
    }

    public GameProfile? GetProfileForProcess(string processPath)
    {
        if (string.IsNullOrEmpty(processPath)) return null;

        var processName = GameProfile.ExtractProcessName(processPath);

        lock (_lock)
        {
            // Matches only enabled profiles, by lowercase process name or by full path, both
            // ignoring case, and the first in list order wins. Example: "D:\Steam\Game.exe"
            // matches a profile stored for "C:\Old\GAME.EXE" because both reduce to "game".
            return _profiles.FirstOrDefault(p =>
                p.IsEnabled &&
                (p.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase) ||
                 p.ExecutablePath.Equals(processPath, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public GameProfile? GetProfileById(string profileId)
    {
        lock (_lock)
        {
            return _profiles.FirstOrDefault(p => p.Id == profileId);
        }
    }
}
