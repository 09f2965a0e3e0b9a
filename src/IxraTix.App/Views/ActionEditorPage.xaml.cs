/*
 * Provides a page for creating or editing one trigger-to-haptic mapping inside a game profile. The
 * host calls Initialize before showing it; that fills the form either from an existing mapping or
 * with defaults. The user captures a key or mouse button, picks a pattern, modifier, cooldown and
 * hold option, and can play test haptics. Save_Click validates the input, rejects duplicate
 * triggers, writes the mapping into the profile's Mappings list, persists the profile through
 * App.ProfileManager, then raises MappingSaved and NavigateBack. Flags such as _isInitializing and
 * _isUpdatingCooldown keep programmatic control changes from running user-facing side effects.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxraTix.Core.Interfaces;
using IxraTix.Core.Models;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace IxraTix.App.Views
{
    /// <summary>
    /// Full-page action editor for adding/editing button-to-haptic mappings.
    /// </summary>
    public partial class ActionEditorPage : UserControl
    {
        /// <summary>
        /// Profile whose Mappings list is changed in place; while it is null, Save_Click and
        /// DeleteAction_Click return without doing anything.
        /// </summary>
        private GameProfile? _profile;
        /// <summary>
        /// The mapping being edited. In edit mode Save_Click overwrites this same object rather
        /// than adding a copy.
        /// </summary>
        private KeyMapping? _editingMapping;
        private bool _isEditMode;
        /// <summary>
        /// True only between a click on the capture button and the first matching key or mouse
        /// press; the preview handlers ignore input otherwise.
        /// </summary>
        private bool _isCapturing;
        /// <summary>
        /// Set while the constructor or Initialize changes selections in code, so
        /// HapticPattern_SelectionChanged does not play a preview for those changes.
        /// </summary>
        private bool _isInitializing;
        private TriggerType _triggerType;
        private VirtualKey _capturedKey;
        private IxraTix.Core.Interfaces.MouseButton? _capturedMouseButton;
        /// <summary>
        /// Token source for the current hold-to-test repeat loop; it is replaced on each press and
        /// cancelled on release or leave.
        /// </summary>
        private CancellationTokenSource? _holdTestCts;
        private bool _isHoldTesting;
        /// <summary>
        /// Guard that stops the cooldown slider and text box handlers from triggering each other in
        /// a loop.
        /// </summary>
        private bool _isUpdatingCooldown;

        public event EventHandler? NavigateBack;
        public event EventHandler<KeyMapping>? MappingSaved;

        public ActionEditorPage()
        {
            InitializeComponent();

            // The pattern list is filled here so the combo already has items before Initialize
            // tries to select one by name.
            _isInitializing = true;
            LoadHapticPatterns();
            _isInitializing = false;
        }

        /// <summary>
        /// Initialize the editor with an existing profile.
        /// </summary>
        public void Initialize(GameProfile profile, KeyMapping? existingMapping = null)
        {
            _isInitializing = true;
            _profile = profile;
            _editingMapping = existingMapping;
            // Edit mode is decided only by whether a mapping was passed in; it drives the title,
            // button text, Delete visibility and Save behaviour.
            _isEditMode = existingMapping != null;

            PageTitle.Text = _isEditMode ? "Edit Action" : "Add New Action";
            SaveButton.Content = _isEditMode ? "Save Changes" : "Save Action";
            DeleteActionButton.Visibility = _isEditMode ? Visibility.Visible : Visibility.Collapsed;

            if (_isEditMode && existingMapping != null)
            {
                LoadExistingMapping(existingMapping);
            }
            else
            {
                ResetForm();
            }

            _isInitializing = false;
        }

        /// <summary>
        /// Copies a mapping's values into the form controls. The trigger type combo is set before
        /// the captured key and button fields are assigned, because its SelectionChanged handler
        /// clears those fields; in the opposite order the loaded trigger would be wiped.
        /// </summary>
        private void LoadExistingMapping(KeyMapping mapping)
        {
            // Load trigger type
            TriggerTypeCombo.SelectedIndex = mapping.TriggerType == TriggerType.Keyboard ? 0 : 1;
            _triggerType = mapping.TriggerType;

            // Load captured input
            _capturedKey = mapping.TriggerKey;
            _capturedMouseButton = mapping.TriggerMouseButton;

            // If a mouse mapping has no button stored, the capture button keeps its earlier
            // caption.
            if (_triggerType == TriggerType.Keyboard)
            {
                CaptureButton.Content = $"✓ Captured: {_capturedKey}";
            }
            else if (_capturedMouseButton != null)
            {
                CaptureButton.Content = $"✓ Captured: {GetMouseButtonDisplayName(_capturedMouseButton.Value)}";
            }

            CaptureInstructionText.Text = "Click to change the captured input";

            // Load haptic pattern
            for (int i = 0; i < HapticPatternCombo.Items.Count; i++)
            {
                // Items are anonymous objects built in LoadHapticPatterns, so Name can only be
                // read by reflection here. If no item matches, the combo keeps its current
                // selection.
                var item = HapticPatternCombo.Items[i];
                if (item != null)
                {
                    var itemType = item.GetType();
                    var namePropertyInfo = itemType.GetProperty("Name");
                    var nameValue = namePropertyInfo?.GetValue(item)?.ToString();
                    if (nameValue == mapping.HapticPattern)
                    {
                        HapticPatternCombo.SelectedIndex = i;
                        break;
                    }
                }
            }

            // Load modifier
            ModifierCombo.SelectedIndex = mapping.RequiredModifier switch
            {
                VirtualKey.Shift => 1,
                VirtualKey.Control => 2,
                VirtualKey.Alt => 3,
                VirtualKey.LButton => 4,
                VirtualKey.RButton => 5,
                _ => 0
            };

            // Load cooldown
            CooldownSlider.Value = mapping.CooldownMs;

            // Load hold repeat
            HoldRepeatCheck.IsChecked = mapping.TriggerOnHold;
        }

        /// <summary>
        /// Puts the form back to add-mode defaults: keyboard trigger, nothing captured, first
        /// pattern, no modifier, zero cooldown, and no hold repeat.
        /// </summary>
        private void ResetForm()
        {
            TriggerTypeCombo.SelectedIndex = 0;
            _triggerType = TriggerType.Keyboard;

            _capturedKey = VirtualKey.None;
            _capturedMouseButton = null;
            _isCapturing = false;
            CaptureButton.Content = "Click to capture input";
            CaptureInstructionText.Text = "Click the button below, then press a key";

            if (HapticPatternCombo.Items.Count > 0)
            {
                HapticPatternCombo.SelectedIndex = 0;
            }
            ModifierCombo.SelectedIndex = 0;
            CooldownSlider.Value = 0;
            HoldRepeatCheck.IsChecked = false;
        }

        /// <summary>
        /// Binds the combo to anonymous items: Display is the visible text, and Name is the
        /// SelectedValue that the preview and Save use.
        /// </summary>
        private void LoadHapticPatterns()
        {
            try
            {
                HapticPatternCombo.ItemsSource = HapticPatterns.All
                    .Select(p => new { Name = p.Name, Display = p.DisplayName + " - " + p.Description })
                    .ToList();
                HapticPatternCombo.DisplayMemberPath = "Display";
                HapticPatternCombo.SelectedValuePath = "Name";
                if (HapticPatternCombo.Items.Count > 0)
                {
                    HapticPatternCombo.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // A failure is written to debug output only, which leaves the combo empty; preview
                // and save then fall back to the default pattern name.
                System.Diagnostics.Debug.WriteLine($"Error loading haptic patterns: {ex.Message}");
            }
        }

        #region Event Handlers

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateBack?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Combo index 0 means keyboard and any other index means mouse button, the same mapping
        /// LoadExistingMapping uses when it sets the index.
        /// </summary>
        private void TriggerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This handler can fire while the XAML is still loading, before CaptureButton has been
            // assigned, so it returns early in that case.
            if (CaptureButton == null) return;

            _triggerType = TriggerTypeCombo.SelectedIndex == 0
                ? TriggerType.Keyboard
                : TriggerType.MouseButton;

            CaptureButton.Content = "Click to capture input";
            CaptureInstructionText.Text = _triggerType == TriggerType.Keyboard
                ? "Click the button below, then press a key"
                : "Click the button below, then click a mouse button";

            // Reset captured input
            _capturedKey = VirtualKey.None;
            // Switching type clears any capture, so Save_Click's validation requires a new capture
            // for the newly chosen type.
            _capturedMouseButton = null;
        }

        /// <summary>
        /// Arms capture mode. The next key or mouse press on the focused button is taken as the
        /// trigger by the two Preview handlers below.
        /// </summary>
        private void CaptureButton_Click(object sender, RoutedEventArgs e)
        {
            _isCapturing = true;
            CaptureButton.Content = "⏱️ Waiting for input...";
            CaptureInstructionText.Text = _triggerType == TriggerType.Keyboard
                ? "Press any key now - haptic will play when captured"
                : "Click any mouse button now - haptic will play when captured";

            // Focus the button to ensure keyboard events are captured
            CaptureButton.Focus();
        }

        /// <summary>
        /// Takes the first key press while armed for a keyboard trigger. Marking it handled keeps
        /// the key from also acting on the button, for example Space or Enter clicking it again.
        /// </summary>
        private async void CaptureButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_isCapturing || _triggerType != TriggerType.Keyboard) return;

            // The Win32 virtual-key code from KeyInterop is cast straight to VirtualKey, so that
            // enum's values are taken as Win32 codes. Alt and F10 arrive as Key.System, with the
            // pressed key in SystemKey.
            _capturedKey = (VirtualKey)KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key);
            CaptureButton.Content = $"✓ Captured: {_capturedKey}";
            CaptureInstructionText.Text = "Testing haptic feedback...";
            _isCapturing = false;
            e.Handled = true;

            // Play haptic through Logi Haptic Plugin bridge
            await TriggerHapticPreview();

            CaptureInstructionText.Text = "Key captured! Select a haptic pattern or save the action.";
        }

        /// <summary>
        /// Takes the first mouse press while armed for a mouse trigger. A button that matches no
        /// case gives null, so capture stays armed and the event is not handled.
        /// </summary>
        private async void CaptureButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isCapturing || _triggerType != TriggerType.MouseButton) return;

            _capturedMouseButton = e.ChangedButton switch
            {
                System.Windows.Input.MouseButton.Left => IxraTix.Core.Interfaces.MouseButton.Left,
                System.Windows.Input.MouseButton.Right => IxraTix.Core.Interfaces.MouseButton.Right,
                System.Windows.Input.MouseButton.Middle => IxraTix.Core.Interfaces.MouseButton.Middle,
                System.Windows.Input.MouseButton.XButton1 => IxraTix.Core.Interfaces.MouseButton.XButton1,
                System.Windows.Input.MouseButton.XButton2 => IxraTix.Core.Interfaces.MouseButton.XButton2,
                _ => null
            };

            if (_capturedMouseButton != null)
            {
                CaptureButton.Content = $"✓ Captured: {GetMouseButtonDisplayName(_capturedMouseButton.Value)}";
                CaptureInstructionText.Text = "Testing haptic feedback...";
                _isCapturing = false;
                // Handling the preview press stops the button's own click processing, so the click
                // being captured does not run CaptureButton_Click and re-arm capture.
                e.Handled = true;

                // Play haptic through Logi Haptic Plugin bridge
                await TriggerHapticPreview();

                CaptureInstructionText.Text = "Button captured! Select a haptic pattern or save the action.";
            }
        }

        /// <summary>
        /// Gives the names shown to the user; for example, XButton1 is shown as "Mouse 4". Values
        /// not listed fall back to the enum name.
        /// </summary>
        private static string GetMouseButtonDisplayName(IxraTix.Core.Interfaces.MouseButton button)
        {
            return button switch
            {
                IxraTix.Core.Interfaces.MouseButton.Left => "Left Click",
                IxraTix.Core.Interfaces.MouseButton.Right => "Right Click",
                IxraTix.Core.Interfaces.MouseButton.Middle => "Middle Click",
                IxraTix.Core.Interfaces.MouseButton.XButton1 => "Mouse 4",
                IxraTix.Core.Interfaces.MouseButton.XButton2 => "Mouse 5",
                _ => button.ToString()
            };
        }

        /// <summary>
        /// Plays the newly chosen pattern at once, except for selections set in code while
        /// _isInitializing is true.
        /// </summary>
        private async void HapticPattern_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing) return;
            var patternName = HapticPatternCombo.SelectedValue as string;
            if (!string.IsNullOrEmpty(patternName))
            {
                await TriggerHapticPreview();
            }
        }

        private async void TestHaptic_Click(object sender, RoutedEventArgs e)
        {
            await TriggerHapticPreview();
        }

        /// <summary>
        /// Starts hold-to-test: one haptic right away, then repeats every cooldown milliseconds
        /// until the mouse is released, leaves the button, or a new press starts a new loop.
        /// </summary>
        private async void TestHapticButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capture mouse to continue tracking even if cursor leaves button
            if (sender is Button button)
            {
                // Capturing the mouse makes sure PreviewMouseUp reaches this button even if the
                // cursor is released elsewhere, so the loop still stops.
                button.CaptureMouse();
            }

            // Cancel any existing hold test
            _holdTestCts?.Cancel();
            _holdTestCts = new CancellationTokenSource();
            _isHoldTesting = true;
            var cancellationToken = _holdTestCts.Token;

            // Get current cooldown for interval
            int cooldown = (int)CooldownSlider.Value;
            // Short cooldowns are raised to a 100 ms repeat interval. For example, 0 or 30 gives
            // 100 ms, while 50 stays 50 ms.
            if (cooldown < 50) cooldown = 100; // Minimum interval for hold test

            // Handled before the first await, while the press is still being routed.
            e.Handled = true;

            // Fire immediately
            await TriggerHapticPreview();

            // Continue firing at cooldown intervals while held
            _ = Task.Run(async () =>
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested && _isHoldTesting)
                    {
                        await Task.Delay(cooldown).ConfigureAwait(false);
                        if (cancellationToken.IsCancellationRequested || !_isHoldTesting)
                            break;

                        // TriggerHapticPreview reads and writes controls, so each repeat is sent
                        // back to the UI thread through the Dispatcher.
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            await TriggerHapticPreview();
                        });
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// Clears the flag and cancels the token, so a loop that is waiting on Task.Delay stops at
        /// its next check.
        /// </summary>
        private void TestHapticButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _isHoldTesting = false;
            _holdTestCts?.Cancel();

            if (sender is Button button)
            {
                button.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// While the button holds mouse capture, leaving it does not stop the test; release is
        /// handled by PreviewMouseUp instead.
        /// </summary>
        private void TestHapticButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only stop if mouse wasn't captured by button (fallback)
            if (sender is Button button && !button.IsMouseCaptured)
            {
                _isHoldTesting = false;
                _holdTestCts?.Cancel();
            }
        }

        /// <summary>
        /// Fire the currently selected haptic pattern for sample testing.
        /// </summary>
        private async Task TriggerHapticPreview()
        {
            // Sends the selected pattern name to App.HapticClient. A false result, a missing
            // client, or an exception is shown in the instruction text and not thrown, so async
            // void callers cannot crash on it.
            try
            {
                var patternName = HapticPatternCombo.SelectedValue as string;
                if (string.IsNullOrEmpty(patternName))
                {
                    // Same default pattern name that Save_Click stores when no pattern is
                    // selected.
                    patternName = "sharp_collision";
                }

                if (App.HapticClient != null)
                {
                    var success = await App.HapticClient.TriggerHapticAsync(patternName);
                    if (!success)
                    {
                        CaptureInstructionText.Text = "⚠️ Haptic plugin not connected. Check Logi Options+.";
                    }
                }
                else
                {
                    CaptureInstructionText.Text = "⚠️ Haptic client not initialized.";
                }
            }
            catch (Exception ex)
            {
                CaptureInstructionText.Text = "⚠️ Haptic error: " + ex.Message;
            }
        }

        /// <summary>
        /// Writes the slider value to the text box as a whole number; the null check covers events
        /// raised while the XAML is still loading.
        /// </summary>
        private void CooldownSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (CooldownText != null && !_isUpdatingCooldown)
            {
                _isUpdatingCooldown = true;
                CooldownText.Text = ((int)CooldownSlider.Value).ToString();
                _isUpdatingCooldown = false;
            }
        }

        private void CooldownText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isUpdatingCooldown) return;

            // Text that is not a number leaves the slider unchanged. Numbers are clamped to 0–5000
            // before being applied, so typing 9000 moves the slider to 5000.
            if (int.TryParse(CooldownText.Text.Trim(), out int value))
            {
                _isUpdatingCooldown = true;
                value = Math.Clamp(value, 0, 5000);
                CooldownSlider.Value = value;
                _isUpdatingCooldown = false;
            }
        }

        /// <summary>
        /// Reverse of the modifier switch in LoadExistingMapping: the same index order, with index
        /// 0 or any unknown index meaning no modifier (null). Mouse buttons can also act as
        /// modifiers.
        /// </summary>
        private VirtualKey? GetSelectedModifier()
        {
            return ModifierCombo.SelectedIndex switch
            {
                1 => VirtualKey.Shift,
                2 => VirtualKey.Control,
                3 => VirtualKey.Alt,
                4 => VirtualKey.LButton,
                5 => VirtualKey.RButton,
                _ => null
            };
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            NavigateBack?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Works only in edit mode with a profile. It removes every mapping with the edited Id,
        /// persists the profile, then navigates back without raising MappingSaved.
        /// </summary>
        private void DeleteAction_Click(object sender, RoutedEventArgs e)
        {
            if (_profile == null || _editingMapping == null) return;

            var result = MessageBox.Show(
                "Are you sure you want to delete this action?",
                "Delete Action",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                _profile.Mappings.RemoveAll(m => m.Id == _editingMapping.Id);
                App.ProfileManager.UpdateProfile(_profile);
                NavigateBack?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Checks that the input for the current trigger type was captured and is not a duplicate,
        /// then updates or adds the mapping and persists the profile.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (_profile == null) return;

            // Validate input
            if (_triggerType == TriggerType.Keyboard && _capturedKey == VirtualKey.None)
            {
                MessageBox.Show("Please capture a key first.", "Missing Input",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_triggerType == TriggerType.MouseButton && _capturedMouseButton == null)
            {
                MessageBox.Show("Please capture a mouse button first.", "Missing Input",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var modifier = GetSelectedModifier();
            // For a new mapping editingId is null, so no mapping is skipped. When editing, the
            // mapping itself is skipped so saving it unchanged is not flagged as a duplicate.
            var editingId = _isEditMode ? _editingMapping?.Id : null;

            // Check for duplicate triggers
            var existingMapping = _profile.Mappings.FirstOrDefault(m =>
                m.Id != editingId &&
                m.TriggerType == _triggerType &&
                m.RequiredModifier == modifier &&
                (_triggerType == TriggerType.Keyboard
                    ? m.TriggerKey == _capturedKey
                    : m.TriggerMouseButton == _capturedMouseButton));

            if (existingMapping != null)
            {
                MessageBox.Show(
                    "This trigger is already assigned to another action in this profile.",
                    "Duplicate Trigger",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            KeyMapping savedMapping;

            if (_isEditMode && _editingMapping != null)
            {
                // Update existing mapping
                savedMapping = _editingMapping;
                savedMapping.TriggerType = _triggerType;
                savedMapping.TriggerKey = _capturedKey;
                savedMapping.TriggerMouseButton = _capturedMouseButton;
                savedMapping.HapticPattern = HapticPatternCombo.SelectedValue as string ?? "sharp_collision";
                savedMapping.CooldownMs = (int)CooldownSlider.Value;
                savedMapping.RequiredModifier = modifier;
                savedMapping.TriggerOnHold = HoldRepeatCheck.IsChecked ?? false;
                // The hold repeat interval is always saved as 100 ms; the form has no control for
                // it.
                savedMapping.HoldRepeatIntervalMs = 100;
            }
            else
            {
                // Create new mapping
                savedMapping = new KeyMapping
                {
                    TriggerType = _triggerType,
                    TriggerKey = _capturedKey,
                    TriggerMouseButton = _capturedMouseButton,
                    HapticPattern = HapticPatternCombo.SelectedValue as string ?? "sharp_collision",
                    CooldownMs = (int)CooldownSlider.Value,
                    RequiredModifier = modifier,
                    TriggerOnHold = HoldRepeatCheck.IsChecked ?? false,
                    HoldRepeatIntervalMs = 100
                };
                // A new mapping is added to the profile's list only after it has passed every
                // check above.
                _profile.Mappings.Add(savedMapping);
            }

            App.ProfileManager.UpdateProfile(_profile);
            // MappingSaved is raised before NavigateBack, so listeners get the saved mapping
            // before the page is left.
            MappingSaved?.Invoke(this, savedMapping);
            NavigateBack?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
