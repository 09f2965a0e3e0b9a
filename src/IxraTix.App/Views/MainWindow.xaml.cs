using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using IxraTix.Core.Models;
using IxraTix.Core.Interfaces;

namespace IxraTix.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Profile shown in the editor pane. Null whenever nothing is selected in ProfileList; every
    /// handler that edits a profile returns early in that case.
    /// </summary>
    private GameProfile? _selectedProfile;
    /// <summary>
    /// True while MappingList is being rebuilt. While it is set, the Hold and pattern handlers
    /// ignore the events that binding fires, so they do not save or preview anything.
    /// </summary>
    private bool _isRefreshingMappings;

    public MainWindow()
    {
        InitializeComponent();
        // Shows the running version, e.g. "v1.2.0" when CurrentVersion is "1.2.0".
        VersionText.Text = $"v{Core.Services.UpdateService.CurrentVersion}";
        
        // Set tray icon
        try
        {
            // The icon is an embedded resource. If it is missing or unreadable, the catch below
            // leaves the tray icon unset rather than failing window construction.
            var iconUri = new Uri("pack://application:,,,/Resources/Images/icon.ico");
            var iconStream = Application.GetResourceStream(iconUri);
            if (iconStream != null)
            {
                TrayIcon.Icon = new System.Drawing.Icon(iconStream.Stream);
            }
        }
        catch
        {
            // Fallback to default icon if file doesn't exist yet
        }
        
        // Profile and license UI are filled in on Loaded, not here, so the named controls are
        // ready first.
        Loaded += MainWindow_Loaded;
        ActionEditorPage.NavigateBack += ActionEditorPage_NavigateBack;
        ActionEditorPage.MappingSaved += ActionEditorPage_MappingSaved;
    }

    /// <summary>
    /// An async void event handler. An exception after the await cannot be caught by the caller.
    /// </summary>
    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        RefreshProfileList();
        UpdateLicenseStatus();
        
        // Set toggle state
        MasterToggle.IsChecked = App.StateManager.State.MasterEnabled;
        EnableMenuItem.IsChecked = App.StateManager.State.MasterEnabled;

        // Subscribe to license state changes so UI updates when trial expires or license revalidated
        App.StateManager.StateChanged += (s, args) =>
        {
            // The handler writes to controls, which only the UI thread may touch. InvokeAsync lets
            // the event be raised from any thread without waiting for the UI thread while the
            // raiser holds its lock. The subscription is never removed; the window stays alive
            // until shutdown because OnClosing cancels every close.
            Dispatcher.InvokeAsync(() =>
            {
                if (args.ChangeType == StateChangeType.LicenseChanged)
                    UpdateLicenseStatus();
            });
        };

        // Start background services
        App.InputHookService.Start();
        App.WindowMonitorService.Start(App.Settings.WindowPollIntervalMs);

        // Check plugin connection
        await App.HapticClient.IsPluginAvailableAsync();
    }

    private void RefreshProfileList()
    {
        // Assigning the same collection again would not refresh the ListBox, so it is cleared
        // first. Clearing drops the selection and raises SelectionChanged with null. Callers that
        // want a profile selected must set it after this call.
        ProfileList.ItemsSource = null;
        ProfileList.ItemsSource = App.ProfileManager.Profiles;
    }

    private void UpdateLicenseStatus()
    {
        var state = App.StateManager.State;
        
        // Check for local testing mode
        var localMode = Environment.GetEnvironmentVariable("LOCAL_MODE");
        var debugMode = Environment.GetEnvironmentVariable("DEBUG_MODE");
        
        // Comparison ignores case, so "TRUE" and "True" also match. Either variable overrides
        // every license state below.
        if (localMode?.ToLower() == "true" || debugMode?.ToLower() == "true")
        {
            LicenseBanner.Visibility = Visibility.Visible;
            LicenseBanner.Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(46, 204, 113)); // Green
            LicenseStatusText.Text = "🧪 Local Testing Mode";
            ActivateLicenseButton.Visibility = Visibility.Collapsed;
            return;
        }
        
        // The same banner and buttons are reused for every state. Each case therefore sets
        // background, text and button visibility itself rather than relying on the previous state.
        switch (state.LicenseState)
        {
            case LicenseState.Licensed:
                LicenseBanner.Visibility = Visibility.Visible;
                LicenseBanner.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(46, 204, 113)); // Green
                LicenseStatusText.Text = "License Active";
                BuyLicenseButton.Visibility = Visibility.Collapsed;
                ActivateLicenseButton.Content = "Remove License";
                ActivateLicenseButton.Visibility = Visibility.Visible;
                break;
                
            case LicenseState.TrialActive:
                LicenseBanner.Visibility = Visibility.Visible;
                LicenseBanner.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(245, 166, 35)); // Orange
                LicenseStatusText.Text = $"Trial: {state.TrialDaysRemaining} days remaining";
                BuyLicenseButton.Visibility = Visibility.Visible;
                ActivateLicenseButton.Content = "Activate";
                ActivateLicenseButton.Visibility = Visibility.Visible;
                break;
                
            case LicenseState.TrialExpired:
                LicenseBanner.Visibility = Visibility.Visible;
                LicenseBanner.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(231, 76, 60)); // Red
                LicenseStatusText.Text = "Your trial has ended — haptics are disabled";
                BuyLicenseButton.Visibility = Visibility.Visible;
                ActivateLicenseButton.Content = "Activate";
                ActivateLicenseButton.Visibility = Visibility.Visible;
                break;

            case LicenseState.LicenseRevoked:
                LicenseBanner.Visibility = Visibility.Visible;
                LicenseBanner.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(231, 76, 60)); // Red
                LicenseStatusText.Text = "License revoked — haptics are disabled";
                BuyLicenseButton.Visibility = Visibility.Visible;
                ActivateLicenseButton.Content = "Activate";
                ActivateLicenseButton.Visibility = Visibility.Visible;
                break;

            case LicenseState.Offline:
                LicenseBanner.Visibility = Visibility.Visible;
                LicenseBanner.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(243, 156, 18)); // Amber
                LicenseStatusText.Text = "Offline mode — please check your connection";
                BuyLicenseButton.Visibility = Visibility.Collapsed;
                ActivateLicenseButton.Visibility = Visibility.Collapsed;
                break;

            // Covers any state not listed above.
            default:
                LicenseBanner.Visibility = Visibility.Visible;
                LicenseBanner.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(149, 165, 166)); // Gray
                LicenseStatusText.Text = "Checking license...";
                BuyLicenseButton.Visibility = Visibility.Collapsed;
                ActivateLicenseButton.Visibility = Visibility.Collapsed;
                break;
        }
    }

    private void MasterToggle_Checked(object sender, RoutedEventArgs e)
    {
        // Setting EnableMenuItem raises its Checked handler, which sets MasterToggle back to true.
        // WPF raises Checked only on an actual change, so the two never loop.
        App.StateManager.SetMasterEnabled(true);
        App.TriggerEngine.SetEnabled(true);
        EnableMenuItem.IsChecked = true;
        ToggleStatusText.Text = "Enabled";
    }

    private void MasterToggle_Unchecked(object sender, RoutedEventArgs e)
    {
        App.StateManager.SetMasterEnabled(false);
        App.TriggerEngine.SetEnabled(false);
        EnableMenuItem.IsChecked = false;
        ToggleStatusText.Text = "Disabled";
    }

    private void ProfileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // "as" yields null when the selection is cleared, including by RefreshProfileList.
        _selectedProfile = ProfileList.SelectedItem as GameProfile;
        
        if (_selectedProfile != null)
        {
            ProfileEditor.Visibility = Visibility.Visible;
            EmptyState.Visibility = Visibility.Collapsed;
            
            ProfileNameText.Text = _selectedProfile.DisplayName;
            ProfilePathText.Text = _selectedProfile.ExecutablePath;
            BlockBetterClickCheck.IsChecked = _selectedProfile.BlockBetterClick;
            
            // Load icon dynamically
            try 
            {
                // ExtractAssociatedIcon fails for a missing path, so the file is checked first.
                // Any other failure clears the icon.
                if (File.Exists(_selectedProfile.ExecutablePath))
                {
                    // The using block releases the native icon handle when the block ends.
                    using var icon = System.Drawing.Icon.ExtractAssociatedIcon(_selectedProfile.ExecutablePath);
                    if (icon != null)
                        ProfileIconImage.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }
            } 
            catch { ProfileIconImage.Source = null; }
            
            RefreshMappingList();
        }
        else
        {
            ProfileEditor.Visibility = Visibility.Collapsed;
            EmptyState.Visibility = Visibility.Visible;
        }
    }

    private void RefreshMappingList()
    {
        if (_selectedProfile == null) return;
        
        // Setting ItemsSource makes each row's ComboBox pick up its bound pattern and raise
        // SelectionChanged. Without this flag, that would play a preview for every mapping.
        _isRefreshingMappings = true;
        
        var mappingViewModels = _selectedProfile.Mappings.Select(m => new MappingViewModel(m)).ToList();
        MappingList.ItemsSource = mappingViewModels;
        
        // Reset flag after the UI has finished processing the bindings and firing initial selection-changed events
        Dispatcher.BeginInvoke(new Action(() => _isRefreshingMappings = false), System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    private void AddProfile_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AppSelectorDialog
        {
            Owner = this
        };
        
        // Cancelling the dialog or returning an empty path does nothing.
        if (dialog.ShowDialog() == true && !string.IsNullOrEmpty(dialog.SelectedPath))
        {
            // Windows paths are case-insensitive, so "C:\Games\X.exe" and "c:\games\x.exe" count
            // as the same application.
            var existing = App.ProfileManager.Profiles.FirstOrDefault(p => 
                p.ExecutablePath.Equals(dialog.SelectedPath, StringComparison.OrdinalIgnoreCase));
            
            if (existing != null)
            {
                MessageBox.Show($"This application is already assigned to profile '{existing.DisplayName}'.", 
                    "Duplicate Application", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // ProductName can be null or empty. The fallback for "C:\Games\Foo.exe" is "Foo".
            var name = System.Diagnostics.FileVersionInfo.GetVersionInfo(dialog.SelectedPath).ProductName;
            if (string.IsNullOrEmpty(name)) 
                name = Path.GetFileNameWithoutExtension(dialog.SelectedPath);

            var profile = App.ProfileManager.CreateProfile(dialog.SelectedPath, name);
            RefreshProfileList();
            // Runs after the refresh, which has just cleared the selection.
            ProfileList.SelectedItem = profile;
        }
    }

    private void AddMapping_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedProfile == null) return;
        ShowActionEditor(null);
    }

    private void EditMapping_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedProfile == null) return;
        
        var button = sender as Button;
        // The row template binds Tag to the mapping Id.
        var mappingId = button?.Tag as string;
        
        if (mappingId != null)
        {
            var mapping = _selectedProfile.Mappings.FirstOrDefault(m => m.Id == mappingId);
            if (mapping != null)
            {
                ShowActionEditor(mapping);
            }
        }
    }
    
    private void ShowActionEditor(KeyMapping? existingMapping)
    {
        if (_selectedProfile == null) return;
        
        ActionEditorPage.Initialize(_selectedProfile, existingMapping);
        ActionEditorPage.Visibility = Visibility.Visible;
        MainContent.Visibility = Visibility.Collapsed;
    }
    
    private void ActionEditorPage_NavigateBack(object? sender, EventArgs e)
    {
        ActionEditorPage.Visibility = Visibility.Collapsed;
        MainContent.Visibility = Visibility.Visible;
        RefreshMappingList();
    }
    
    private void ActionEditorPage_MappingSaved(object? sender, KeyMapping mapping)
    {
        // Mapping was already saved in the editor, just refresh the list
        RefreshMappingList();
    }

    private void DeleteMapping_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedProfile == null) return;
        
        var button = sender as Button;
        var mappingId = button?.Tag as string;
        
        if (mappingId != null)
        {
            // Removes every mapping with this Id. It is saved before the list is rebuilt.
            _selectedProfile.Mappings.RemoveAll(m => m.Id == mappingId);
            App.ProfileManager.UpdateProfile(_selectedProfile);
            RefreshMappingList();
        }
    }

    private void HoldCheckbox_Click(object sender, RoutedEventArgs e)
    {
        // The checkbox binding is OneWay, so this handler is the only place the model's
        // TriggerOnHold changes.
        if (_selectedProfile == null || _isRefreshingMappings) return;

        var checkbox = sender as CheckBox;
        var mappingId = checkbox?.Tag as string;

        if (mappingId != null)
        {
            var mapping = _selectedProfile.Mappings.FirstOrDefault(m => m.Id == mappingId);
            if (mapping != null)
            {
                // A null IsChecked counts as false.
                mapping.TriggerOnHold = checkbox?.IsChecked ?? false;
                App.ProfileManager.UpdateProfile(_selectedProfile);
            }
        }
    }

    private void BlockBetterClick_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedProfile == null) return;

        var isChecked = BlockBetterClickCheck.IsChecked ?? false;
        _selectedProfile.BlockBetterClick = isChecked;
        App.ProfileManager.UpdateProfile(_selectedProfile);

        // The blocklist is keyed by process name, not by full path. It is updated after the
        // profile is saved.
        var processName = GameProfile.ExtractProcessName(_selectedProfile.ExecutablePath);
        if (isChecked)
        {
            Services.BetterClickBlocklistManager.AddToBlocklist(processName);
        }
        else
        {
            Services.BetterClickBlocklistManager.RemoveFromBlocklist(processName);
        }
    }

    /// <summary>
    /// Saves and previews the chosen pattern only when the user changes it, not during a list
    /// rebuild.
    /// </summary>
    private async void HapticPattern_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isRefreshingMappings) return;

        // The two-way SelectedValue binding has already written the pattern into the mapping.
        if (_selectedProfile != null)
            App.ProfileManager.UpdateProfile(_selectedProfile);

        var combo = sender as ComboBox;
        // A null, empty or whitespace-only Id skips the preview.
        var patternId = (combo?.SelectedValue as string)?.Trim();
        
        if (!string.IsNullOrEmpty(patternId))
        {
            try
            {
                // Preview errors are swallowed so a failed preview never interrupts editing.
                await App.HapticClient.TriggerHapticAsync(patternId);
            }
            catch
            {
                // Pattern preview failed
            }
        }
    }

    private void EditProfile_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedProfile == null) return;

        var dialog = new AppSelectorDialog
        {
            Owner = this
        };
        
        if (dialog.ShowDialog() == true && !string.IsNullOrEmpty(dialog.SelectedPath))
        {
            // The current profile is excluded, so re-picking its own executable is allowed.
            var existing = App.ProfileManager.Profiles.FirstOrDefault(p => 
                p.Id != _selectedProfile.Id && p.ExecutablePath.Equals(dialog.SelectedPath, StringComparison.OrdinalIgnoreCase));
            
            if (existing != null)
            {
                MessageBox.Show($"This application is already assigned to profile '{existing.DisplayName}'.", 
                    "Duplicate Application", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _selectedProfile.ExecutablePath = dialog.SelectedPath;
            _selectedProfile.ProcessName = GameProfile.ExtractProcessName(dialog.SelectedPath);
            // The name comes from the file name only, unlike AddProfile_Click, which tries
            // ProductName first.
            _selectedProfile.DisplayName = Path.GetFileNameWithoutExtension(dialog.SelectedPath);
            App.ProfileManager.UpdateProfile(_selectedProfile);
            
            ProfileNameText.Text = _selectedProfile.DisplayName;
            ProfilePathText.Text = _selectedProfile.ExecutablePath;
            
            var edited = _selectedProfile;
            RefreshProfileList();
            // Runs after the refresh, which has just cleared the selection.
            ProfileList.SelectedItem = edited;
        }
    }

    private void DuplicateProfile_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedProfile == null) return;

        var dialog = new AppSelectorDialog
        {
            Owner = this
        };
        
        if (dialog.ShowDialog() == true && !string.IsNullOrEmpty(dialog.SelectedPath))
        {
            // The selected profile is not excluded here, so a copy can never share the source's
            // executable.
            var existing = App.ProfileManager.Profiles.FirstOrDefault(p => 
                p.ExecutablePath.Equals(dialog.SelectedPath, StringComparison.OrdinalIgnoreCase));
            
            if (existing != null)
            {
                MessageBox.Show($"This application is already assigned to profile '{existing.DisplayName}'.", 
                    "Duplicate Application", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Create copy of profile
            var newProfile = new GameProfile
            {
                DisplayName = Path.GetFileNameWithoutExtension(dialog.SelectedPath),
                ExecutablePath = dialog.SelectedPath,
                IsEnabled = true,
                Mappings = _selectedProfile.Mappings.Select(m => new KeyMapping
                {
                    TriggerType = m.TriggerType,
                    TriggerKey = m.TriggerKey,
                    TriggerMouseButton = m.TriggerMouseButton,
                    HapticPattern = m.HapticPattern,
                    CooldownMs = m.CooldownMs,
                    RequiredModifier = m.RequiredModifier,
                    TriggerOnHold = m.TriggerOnHold,
                    HoldRepeatIntervalMs = m.HoldRepeatIntervalMs
                }).ToList()
            };
            
            // newProfile only carries the copied mappings. The stored profile is the one
            // CreateProfile returns, and the mappings are saved with UpdateProfile.
            var profile = App.ProfileManager.CreateProfile(dialog.SelectedPath, newProfile.DisplayName);
            foreach (var mapping in newProfile.Mappings)
            {
                profile.Mappings.Add(mapping);
            }
            App.ProfileManager.UpdateProfile(profile);
            
            RefreshProfileList();
            // Matches by Id against the rebuilt list.
            ProfileList.SelectedItem = ProfileList.Items.Cast<GameProfile>().FirstOrDefault(p => p.Id == profile.Id);
        }
    }

    private void DeleteProfile_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedProfile == null) return;
        
        var result = MessageBox.Show(
            $"Are you sure you want to delete the profile '{_selectedProfile.DisplayName}' and all its mappings?",
            "Delete Profile",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);
            
        if (result == MessageBoxResult.Yes)
        {
            App.ProfileManager.DeleteProfile(_selectedProfile.Id);
            // Cleared before the refresh so no handler acts on the deleted profile.
            _selectedProfile = null;
            RefreshProfileList();
            ProfileEditor.Visibility = Visibility.Collapsed;
            EmptyState.Visibility = Visibility.Visible;
        }
    }

    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // .NET 8 defaults UseShellExecute to false. It must be true to open a URL in the default
        // browser. Handled stops WPF from also navigating.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    private void BuyLicense_Click(object sender, RoutedEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(App.Settings.PurchaseUrl)
        {
            UseShellExecute = true
        });
    }

    private async void ActivateLicense_Click(object sender, RoutedEventArgs e)
    {
        // The button label set in UpdateLicenseStatus decides what the user sees. This branch
        // decides what a click does.
        if (App.LicenseService.CurrentState == LicenseState.Licensed)
        {
            // License removal (Deactivate)
            var result = MessageBox.Show(
                $"Are you sure you want to remove your license from this machine?\n\nThis counts toward your monthly transfer limit (2 per month).",
                "Remove License",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
                
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // False means the service reported a failure through LastError. Exceptions are
                    // handled separately below.
                    var success = await App.LicenseService.DeactivateAsync();
                    
                    if (success)
                    {
                        UpdateLicenseStatus();
                        MessageBox.Show("License removed successfully.", "License Removed", 
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // Show the actual error message
                        var errorMsg = string.IsNullOrEmpty(App.LicenseService.LastError) 
                            ? "Failed to remove license. Please check your internet connection."
                            : $"Failed to remove license:\n\n{App.LicenseService.LastError}";
                        
                        MessageBox.Show(errorMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to remove license:\n\n{ex.Message}", "Error", 
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        else
        {
            // License activation
            var modal = new LicenseModal();
            modal.Owner = this;
            modal.ShowDialog();
            // Runs whatever the modal returned, so the banner always reflects the state after the
            // dialog.
            UpdateLicenseStatus();
        }
    }

    private void Window_StateChanged(object? sender, EventArgs e)
    {
        if (WindowState == WindowState.Minimized)
        {
            // Minimizing, including through OnClosing, hides the window from the taskbar and
            // leaves only the tray icon.
            Hide();
            TrayIcon.Visibility = Visibility.Visible;
        }
    }

    private void TrayIcon_TrayMouseDoubleClick(object? sender, RoutedEventArgs e) => RestoreFromTray();

    private void OpenMenuItem_Click(object? sender, RoutedEventArgs e) => RestoreFromTray();

    private void RestoreFromTray()
    {
        Show();
        // Set after Show so a window hidden while minimized comes back at normal size.
        WindowState = WindowState.Normal;
        Activate();

        // Revalidate the license when the window is restored
        App.LicenseService.TriggerRevalidation();
    }

    /// <summary>
    /// Routes through MasterToggle so its handlers update state, engine and text in one place.
    /// </summary>
    private void EnableMenuItem_Checked(object sender, RoutedEventArgs e) => MasterToggle.IsChecked = true;

    private void EnableMenuItem_Unchecked(object sender, RoutedEventArgs e) => MasterToggle.IsChecked = false;

    private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Disposed before shutdown so the icon does not stay in the notification area.
        TrayIcon.Dispose();
        Application.Current.Shutdown();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Closing never exits. It minimizes to the tray, and only the tray Exit item shuts the app
        // down.
        e.Cancel = true;
        WindowState = WindowState.Minimized;
    }
}
