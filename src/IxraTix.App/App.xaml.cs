/*
 * Runs the application as a single instance. The first process claims a named mutex and listens on
 * a named pipe. A later process sends "SHOW" on that pipe to the first and exits. The first
 * process then adds crash logging, builds the shared services exposed as static properties, loads
 * profiles, wires events, starts licensing with a heartbeat and may check for updates. Input hook
 * events pass master-enable and license gates into the trigger engine, whose haptic events reach
 * the haptic client one at a time, while foreground-window changes choose the active profile and
 * keep the better-click blocklist in step.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DotNetEnv;
using IxraTix.Core.Configuration;
using IxraTix.Core.Interfaces;
using IxraTix.App.Services;
using IxraTix.Core.Models;
using IxraTix.Core.Services;
using IxraTix.Core.State;
using IxraTix.IPC;
using IxraTix.Licensing;
using IxraTix.Windows.Helpers;
using IxraTix.Windows.Services;
using Velopack;
using Velopack.Locators;

namespace IxraTix.App
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the owned mutex stays referenced for the whole run.
        /// </summary>
        private static Mutex? _singleInstanceMutex;
        /// <summary>
        /// Token source of the latest haptic dispatch; each new dispatch cancels the previous one
        /// before replacing it.
        /// </summary>
        private static CancellationTokenSource? _hapticCts;
        /// <summary>
        /// Stops the show-window pipe listener loop; OnExit cancels it.
        /// </summary>
        private static CancellationTokenSource? _pipeListenerCts;
        private static readonly object _hapticLock = new();
        /// <summary>
        /// Guarded by _hapticLock and true while a haptic task runs, so triggers that arrive
        /// meanwhile are dropped rather than queued.
        /// </summary>
        private static bool _hapticInProgress;

        /// <summary>
        /// These are assigned once in OnStartup and are null until then, which is also how they
        /// stay in a second instance that exits early; OnExit reaches them through ?. for that
        /// case.
        /// </summary>
        public static AppSettings Settings { get; private set; } = null!;
        public static IStateManager StateManager { get; private set; } = null!;
        public static IProfileManager ProfileManager { get; private set; } = null!;
        public static IInputHookService InputHookService { get; private set; } = null!;
        public static IWindowMonitorService WindowMonitorService { get; private set; } = null!;
        public static IHapticClient HapticClient { get; private set; } = null!;
        public static ILicenseService LicenseService { get; private set; } = null!;
        public static ITriggerEngine TriggerEngine { get; private set; } = null!;

        /// <summary>
        /// The method returns to WPF at the first await on licensing, so the rest of startup
        /// finishes while the application is already running.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Check for existing instance
            _singleInstanceMutex = new Mutex(true, "IxraTix_SingleInstance", out var isNewInstance);
            // The first process creates and owns the mutex; any later process gets isNewInstance
            // false.
            if (!isNewInstance)
            {
                // Another instance is running - signal it to show window, then exit
                try
                {
                    // "." means the local machine, and Out is enough because only the running
                    // instance reads.
                    using var client = new NamedPipeClientStream(".", "IxraTixShowWindow", PipeDirection.Out);
                    // The connection waits up to 1000 ms, and a timeout falls into the catch, so
                    // this copy exits either way.
                    client.Connect(1000); // 1 second timeout
                    using var writer = new StreamWriter(client);
                    writer.WriteLine("SHOW");
                    writer.Flush();
                }
                catch
                {
                    // If connection fails, the other instance might not be listening yet
                    // Just exit silently
                }
                // Shutdown runs before any service is created, so in this process the static
                // properties stay null.
                Shutdown();
                return;
            }

            // Start listening for show signals from other instances
            StartSingleInstanceListener();

            // Set up crash logging so silent crashes are visible
            var crashLogPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "IxraTix", "crash.log");
            // This covers exceptions on any thread; each one overwrites crash.log, and the inner
            // catch keeps a failed write from stopping the message box.
            AppDomain.CurrentDomain.UnhandledException += (s, args) =>
            {
                var ex = args.ExceptionObject as Exception;
                try { File.WriteAllText(crashLogPath, $"Unhandled Exception:\n{ex?.ToString() ?? "Unknown"}"); } catch { }
                MessageBox.Show($"Fatal Error:\n{ex?.Message}\n\nSee crash.log in %LocalAppData%\\IxraTix for details", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            };
            DispatcherUnhandledException += (s, args) =>
            {
                try { File.WriteAllText(crashLogPath, $"UI Thread Exception:\n{args.Exception}"); } catch { }
                MessageBox.Show($"Error:\n{args.Exception.Message}\n\nSee crash.log in %LocalAppData%\\IxraTix for details", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Marking the exception handled keeps the application running after the message
                // box instead of ending it.
                args.Handled = true;
            };

            // Initialize services
            Env.Load();
            // Read after Env.Load, so values from a .env file are already in the environment.
            Settings = AppSettings.LoadFromEnvironment();
            StateManager = new StateManager();
            ProfileManager = new ProfileManager();
            InputHookService = new Win32InputHookService();
            WindowMonitorService = new Win32WindowMonitor();
            // The port comes from Settings, which must be loaded first.
            HapticClient = new HapticHttpClient(Settings.HapticPluginPort);
            TriggerEngine = new TriggerEngine();

            // Initialize licensing
            var machineId = MachineIdHelper.GetMachineId();
            var deviceName = MachineIdHelper.GetDeviceName();
            LicenseService = new LicenseService(Settings, machineId, deviceName);

            // Load profiles
            ProfileManager.LoadProfiles();

            // Set up event handlers
            SetupEventHandlers();

            // Initialize license
            await LicenseService.InitializeAsync();
            // The heartbeat starts only after InitializeAsync completes; its later state changes
            // reach StateManager through OnLicenseStateChanged, wired above.
            LicenseService.StartHeartbeat();

            // Update state with license info
            StateManager.UpdateLicenseState(LicenseService.CurrentState, LicenseService.TrialDaysRemaining);

            // Check for updates (installer users only)
            if (!Program.IsRunningAsPackaged())
                _ = CheckForUpdatesAsync();
        }

        /// <summary>
        /// Started fire-and-forget, it asks the update manager for a newer release and returns on
        /// null. The prompt runs on the UI thread through the Dispatcher, and it downloads and
        /// restarts only on Yes; any exception ends the check quietly.
        /// </summary>
        private async Task CheckForUpdatesAsync()
        {
            try
            {
                // Arm64 processes use the arm64 feed, and every other architecture, x86 included,
                // uses the default one.
                var feedUrl = RuntimeInformation.ProcessArchitecture == Architecture.Arm64
                    ? "https://updates.example/download/releases/windows-arm64/"
                    : "https://updates.example/download/releases/windows/";

                var mgr = new UpdateManager(feedUrl);
                var newVersion = await mgr.CheckForUpdatesAsync();
                if (newVersion == null) return; // Already on latest

                // Only major, minor and patch appear in the prompt.
                var v = newVersion.TargetFullRelease.Version;
                var result = await Dispatcher.InvokeAsync(() =>
                    MessageBox.Show(
                        $"A new version of IxraTix is available (v{v.Major}.{v.Minor}.{v.Patch}).\n\nWould you like to update now? The app will restart automatically.",
                        "Update Available",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information));

                if (result != MessageBoxResult.Yes) return;

                await mgr.DownloadUpdatesAsync(newVersion);
                // This exits the current process to apply the update and then restarts the
                // application.
                mgr.ApplyUpdatesAndRestart(newVersion);
            }
            catch
            {
                // Silent fail - don't bother users if update check fails (no internet, server down, etc.)
            }
        }

        /// <summary>
        /// Every service must exist before this runs, since it subscribes to each; OnStartup calls
        /// it before licensing initialises.
        /// </summary>
        private void SetupEventHandlers()
        {
            // Window monitoring
            WindowMonitorService.ActiveWindowChanged += OnActiveWindowChanged;

            // Input events
            InputHookService.KeyDown += OnKeyDown;
            InputHookService.KeyUp += OnKeyUp;
            InputHookService.MouseDown += OnMouseDown;
            InputHookService.MouseUp += OnMouseUp;

            // Trigger events
            TriggerEngine.HapticTriggered += OnHapticTriggered;

            // Plugin connection
            HapticClient.ConnectionStateChanged += OnPluginConnectionChanged;

            // License state changes (e.g. heartbeat confirms kick)
            LicenseService.StateChanged += OnLicenseStateChanged;
        }

        /// <summary>
        /// Events without a process path are ignored. A different matching profile is switched to,
        /// and no match while a profile is active deactivates it; the same profile again, or no
        /// match with none active, changes nothing.
        /// </summary>
        private void OnActiveWindowChanged(object? sender, WindowChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.ProcessPath))
                return;

            var profile = ProfileManager.GetProfileForProcess(e.ProcessPath);

            // Treat profile-switch and deactivation as Previous→Next transitions
            // so the better-click blocklist stays correct across process churn.
            if (profile != null && (profile.Id != ProfileManager.ActiveProfile?.Id))
            {
                // Previous must be read before SetActiveProfile overwrites ActiveProfile, or the
                // blocklist removal would target the new profile.
                var previous = ProfileManager.ActiveProfile;
                ProfileManager.SetActiveProfile(profile.Id);
                // The trigger engine and the state manager get the same profile, so input mapping
                // and displayed state agree.
                TriggerEngine.SetActiveProfile(profile);
                StateManager.SetActiveProfile(profile);
                UpdateBetterClickBlocklist(previous, profile);
            }
            else if (profile == null && ProfileManager.ActiveProfile != null)
            {
                var previous = ProfileManager.ActiveProfile;
                ProfileManager.SetActiveProfile(null);
                TriggerEngine.SetActiveProfile(null);
                StateManager.SetActiveProfile(null);
                UpdateBetterClickBlocklist(previous, null);
            }
        }

        /// <summary>
        /// Removal runs before addition, so when both profiles block and share a process name, the
        /// last call for that name is the add. Switching from a blocking profile to a non-blocking
        /// one or to null only removes, and a null on either side skips its step.
        /// </summary>
        private static void UpdateBetterClickBlocklist(GameProfile? previous, GameProfile? next)
        {
            if (previous?.BlockBetterClick == true)
                BetterClickBlocklistManager.RemoveFromBlocklist(GameProfile.ExtractProcessName(previous.ExecutablePath));
            if (next?.BlockBetterClick == true)
                BetterClickBlocklistManager.AddToBlocklist(GameProfile.ExtractProcessName(next.ExecutablePath));
        }

        private void OnKeyDown(object? sender, Core.Interfaces.KeyEventArgs e)
        {
            // A key press passes only with master enable on, haptics allowed by the license, and
            // no auto-repeat, so a held key triggers once.
            if (!StateManager.State.MasterEnabled) return;
            if (!LicenseService.IsHapticAllowed) return;
            if (e.IsRepeat) return;

            // The held-keys snapshot lets the engine match key combinations.
            var held = InputHookService.GetCurrentlyHeldKeys();
            TriggerEngine.ProcessKeyEvent(e.Key, true, held);
        }

        private void OnKeyUp(object? sender, Core.Interfaces.KeyEventArgs e)
        {
            // Releases skip the license and repeat checks, so while master enable is on the engine
            // sees the release of each press it received.
            if (!StateManager.State.MasterEnabled) return;

            var held = InputHookService.GetCurrentlyHeldKeys();
            TriggerEngine.ProcessKeyEvent(e.Key, false, held);
        }

        private void OnMouseDown(object? sender, Core.Interfaces.MouseEventArgs e)
        {
            if (!StateManager.State.MasterEnabled) return;
            // Mouse presses carry no repeat flag, so only the master and license gates apply.
            if (!LicenseService.IsHapticAllowed) return;

            var held = InputHookService.GetCurrentlyHeldKeys();
            TriggerEngine.ProcessMouseEvent(e.Button, true, held);
        }

        private void OnMouseUp(object? sender, Core.Interfaces.MouseEventArgs e)
        {
            // Like key releases, mouse releases are gated only by master enable.
            if (!StateManager.State.MasterEnabled) return;

            var held = InputHookService.GetCurrentlyHeldKeys();
            TriggerEngine.ProcessMouseEvent(e.Button, false, held);
        }

        /// <summary>
        /// The lock admits one dispatch at a time, and a trigger that arrives while a task runs is
        /// dropped. The task then runs off the hook thread, rechecks the trigger and sends the
        /// pattern.
        /// </summary>
        private void OnHapticTriggered(object? sender, HapticTriggeredEventArgs e)
        {
            lock (_hapticLock)
            {
                if (_hapticInProgress)
                    return;
                _hapticInProgress = true;

                _hapticCts?.Cancel();
                _hapticCts = new CancellationTokenSource();
            }

            var cts = _hapticCts;
            var mapping = e.Mapping;

            _ = Task.Run(async () =>
            {
                try
                {
                    var heldKeys = InputHookService.GetCurrentlyHeldKeys();

                    // Keyboard mappings check TriggerKey. Mouse mappings convert their button, so
                    // Right becomes RButton, and a mouse mapping without a button counts as not
                    // held.
                    var triggerStillHeld = mapping.TriggerType == TriggerType.Keyboard
                        ? heldKeys.Contains(mapping.TriggerKey)
                        : mapping.TriggerMouseButton.HasValue && heldKeys.Contains(MouseButtonToVirtualKey(mapping.TriggerMouseButton.Value));

                    // A release before the task runs drops the haptic, unless the mapping has
                    // TriggerOnHold set.
                    if (!triggerStillHeld && !mapping.TriggerOnHold)
                        return;

                    // Cancellation from a newer dispatch is checked here, just before the call.
                    if (cts.Token.IsCancellationRequested)
                        return;

                    await HapticClient.TriggerHapticAsync(e.PatternName);
                }
                finally
                {
                    // The flag is reset even when the haptic call throws, so later triggers are
                    // not blocked.
                    lock (_hapticLock) { _hapticInProgress = false; }
                }
            });
        }

        /// <summary>
        /// Buttons outside the five listed map to VirtualKey.None.
        /// </summary>
        private static VirtualKey MouseButtonToVirtualKey(MouseButton button) => button switch
        {
            MouseButton.Left => VirtualKey.LButton,
            MouseButton.Right => VirtualKey.RButton,
            MouseButton.Middle => VirtualKey.MButton,
            MouseButton.XButton1 => VirtualKey.XButton1,
            MouseButton.XButton2 => VirtualKey.XButton2,
            _ => VirtualKey.None
        };

        private void OnPluginConnectionChanged(object? sender, ConnectionStateChangedEventArgs e)
        {
            StateManager.UpdatePluginConnection(e.IsConnected);
        }

        private void OnLicenseStateChanged(object? sender, LicenseStateChangedEventArgs e)
        {
            // The trial days are read from the service when the event fires, alongside the new
            // state.
            StateManager.UpdateLicenseState(e.NewState, LicenseService.TrialDaysRemaining);
        }

        /// <summary>
        /// The listener is cancelled first, then hooks, the monitor and the heartbeat stop, and the
        /// services are disposed.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            _pipeListenerCts?.Cancel();
            InputHookService?.Stop();
            WindowMonitorService?.Stop();
            LicenseService?.StopHeartbeat();
            InputHookService?.Dispose();
            WindowMonitorService?.Dispose();
            HapticClient?.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Each loop pass creates a fresh pipe server, accepts one client, reads one line and
        /// disposes the pipe. Cancelling the token makes WaitForConnectionAsync throw
        /// OperationCanceledException, which ends the loop, and other errors start a new pass.
        /// </summary>
        private void StartSingleInstanceListener()
        {
            _pipeListenerCts = new CancellationTokenSource();
            var token = _pipeListenerCts.Token;

            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        using var server = new NamedPipeServerStream(
                            "IxraTixShowWindow",
                            PipeDirection.In);

                        await server.WaitForConnectionAsync(token);

                        using var reader = new StreamReader(server);
                        var message = await reader.ReadLineAsync();

                        if (message == "SHOW")
                        {
                            // Bring the main window to front
                            Dispatcher.Invoke(() =>
                            {
                                // With no main window yet, the signal is ignored.
                                if (MainWindow is { } window)
                                {
                                    window.Show();
                                    window.WindowState = WindowState.Normal;
                                    window.Activate();
                                    window.Topmost = true;
                                    // Setting Topmost on and then off raises the window above
                                    // others without leaving it pinned there.
                                    window.Topmost = false;
                                    window.Focus();
                                }
                            });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch
                    {
                        // Continue listening on other errors
                    }
                }
            }, token);
        }
    }
}
