using IxraTix.Core.Interfaces;
using IxraTix.Core.Models;
using IxraTix.Core.Services;

namespace IxraTix.Tests;

public class ProfileManagerTests : IDisposable
{
    private const string ShooterPath = @"C:\Games\Shooter\Shooter.exe";
    /// <summary>
    /// A unique file per test keeps parallel tests from sharing profiles.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"ixratix-profiles-{Guid.NewGuid()}.json");

    public void Dispose()
    {
        // File.Delete does not throw when the file is missing, so tests that never save need no
        // guard here.
        File.Delete(_path);
        File.Delete(_path + ".bak");
    }

    [Fact]
    public void ProfileWithMappingIsReadBackByNewManager()
    {
        var manager = new ProfileManager(_path);
        var profile = manager.CreateProfile(ShooterPath, "Shooter");
        profile.Mappings.Add(new KeyMapping
        {
            TriggerType = TriggerType.Keyboard,
            TriggerKey = VirtualKey.R,
            HapticPattern = "knock",
            RequiredModifier = VirtualKey.Shift
        });
        // UpdateProfile must persist by itself, because the new manager below only reads the file.
        manager.UpdateProfile(profile);

        var reloaded = new ProfileManager(_path);
        reloaded.LoadProfiles();

        var loaded = Assert.Single(reloaded.Profiles);
        Assert.Equal(profile.Id, loaded.Id);
        // The process name comes from the path: "Shooter.exe" becomes "shooter", with no folder,
        // no extension and lower case.
        Assert.Equal("shooter", loaded.ProcessName);
        var mapping = Assert.Single(loaded.Mappings);
        Assert.Equal(VirtualKey.R, mapping.TriggerKey);
        Assert.Equal("knock", mapping.HapticPattern);
        Assert.Equal(VirtualKey.Shift, mapping.RequiredModifier);
    }

    [Fact]
    public void ProcessLookupIgnoresCaseMatchesByNameAndSkipsDisabledProfiles()
    {
        var manager = new ProfileManager(_path);
        var profile = manager.CreateProfile(ShooterPath, "Shooter");

        Assert.Equal(profile.Id, manager.GetProfileForProcess(@"c:\games\shooter\SHOOTER.EXE")?.Id);
        // Matching goes by file name, so the same executable in another folder still matches.
        Assert.Equal(profile.Id, manager.GetProfileForProcess(@"D:\Elsewhere\shooter.exe")?.Id);
        Assert.Null(manager.GetProfileForProcess(@"C:\Games\Racer\Racer.exe"));
        // An empty path matches nothing and does not throw.
        Assert.Null(manager.GetProfileForProcess(""));

        profile.IsEnabled = false;
        manager.UpdateProfile(profile);
        // A disabled profile is skipped even for its exact path.
        Assert.Null(manager.GetProfileForProcess(ShooterPath));
    }

    [Fact]
    public void DeletingTheActiveProfileClearsIt()
    {
        var manager = new ProfileManager(_path);
        var profile = manager.CreateProfile(ShooterPath, "Shooter");
        var changes = new List<ProfileChangeType>();
        manager.ActiveProfileChanged += (_, e) => changes.Add(e.ChangeType);
        manager.ProfilesChanged += (_, e) => changes.Add(e.ChangeType);

        manager.SetActiveProfile(profile.Id);
        Assert.Same(profile, manager.ActiveProfile);
        manager.DeleteProfile(profile.Id);

        Assert.Null(manager.ActiveProfile);
        Assert.Empty(manager.Profiles);
        // The subscriptions come after CreateProfile, so no creation event is seen. Clearing the
        // active profile on delete raises no event of its own.
        Assert.Equal(new[] { ProfileChangeType.Activated, ProfileChangeType.Deleted }, changes);
        var reloaded = new ProfileManager(_path);
        reloaded.LoadProfiles();
        Assert.Empty(reloaded.Profiles);
    }

    [Fact]
    public void UnreadableFileLoadsAsNoProfilesAndIsKeptAtTheNextSave()
    {
        const string unreadable = "{ this is not a profile list";
        File.WriteAllText(_path, unreadable);
        var manager = new ProfileManager(_path);

        // An unreadable file does not throw; it loads as an empty list.
        manager.LoadProfiles();

        Assert.Empty(manager.Profiles);
        // Saving first copies the old file to ".bak", so the unreadable content survives being
        // overwritten.
        manager.CreateProfile(ShooterPath, "Shooter");
        Assert.Equal(unreadable, File.ReadAllText(_path + ".bak"));
    }
}
