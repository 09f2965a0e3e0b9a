/*
 * Builds one KeyMapping from the dialog's controls. The trigger-type combo chooses keyboard or
 * mouse input. A click on the capture button arms a flag, and the preview handlers then record a
 * single key or mouse button. The other controls supply the haptic pattern, cooldown, modifier and
 * hold-repeat choice. Picking a haptic pattern plays it through App.HapticClient when that client
 * is set. Add_Click refuses to finish until the input matching the current trigger type has been
 * captured, then replaces Mapping and returns true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IxraTix.Core.Models;
using IxraTix.Core.Interfaces;
using MouseButton = IxraTix.Core.Interfaces.MouseButton;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace IxraTix.App.Views
{
    public partial class AddMappingDialog : Window
    {
        /// <summary>
        /// Starts as a default KeyMapping, so a caller reading it after Cancel still gets an
        /// object; only Add_Click replaces it.
        /// </summary>
        public KeyMapping Mapping { get; private set; } = new KeyMapping();
        /// <summary>
        /// Set by CaptureButton_Click and cleared after one accepted input, so only the first
        /// matching press after the click is recorded.
        /// </summary>
        private bool _isCapturing = false;
        private TriggerType _triggerType = TriggerType.Keyboard;
        private VirtualKey _capturedKey;
        private MouseButton? _capturedMouseButton;

        public AddMappingDialog()
        {
            InitializeComponent();
            LoadHapticPatterns();
        }

        private void LoadHapticPatterns()
        {
            try
            {
                // Name becomes the combo's selected value and Display its shown text, per the two
                // paths set below.
                var patterns = HapticPatterns.All.Select(p => new
                {
                    Name = p.Name,
                    Display = p.DisplayName + " - " + p.Description
                }).ToList();

                HapticPatternCombo.ItemsSource = patterns;
                HapticPatternCombo.DisplayMemberPath = "Display";
                HapticPatternCombo.SelectedValuePath = "Name";

                // Guards an empty pattern list, where index 0 would not exist.
                if (HapticPatternCombo.Items.Count > 0)
                {
                    HapticPatternCombo.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading haptic patterns: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TriggerType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // This handler can run while the XAML is still loading, before CaptureButton exists;
            // that early call is skipped.
            if (CaptureButton == null) return;
            
            // Index 0 means keyboard and any other index means mouse button. Both captures are
            // cleared so a stale capture of the other kind cannot satisfy the check in Add_Click.
            _triggerType = TriggerTypeCombo.SelectedIndex == 0 ? TriggerType.Keyboard : TriggerType.MouseButton;
            CaptureButton.Content = "Click to capture input";
            _capturedKey = VirtualKey.None;
            _capturedMouseButton = null;
        }

        private void CaptureButton_Click(object sender, RoutedEventArgs e)
        {
            _isCapturing = true;
            CaptureButton.Content = "Waiting for input...";
            // Focus moves to the button so that its PreviewKeyDown receives the next key press.
            CaptureButton.Focus();
        }

        private void CaptureButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_isCapturing || _triggerType != TriggerType.Keyboard) return;

            // WPF Key is converted to the Win32 virtual-key code and cast to VirtualKey; None
            // counts as "nothing captured" in Add_Click. Alt and F10 arrive as Key.System,
            // with the pressed key in SystemKey.
            _capturedKey = (VirtualKey)KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key);
            CaptureButton.Content = _capturedKey.ToString();
            _isCapturing = false;
            // Marking the key handled keeps it from also acting on the focused button, such as
            // Space pressing it again.
            e.Handled = true;
        }

        private void CaptureButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isCapturing || _triggerType != TriggerType.MouseButton) return;

            // Buttons with no Core equivalent map to null, which leaves capturing armed for the
            // next press.
            _capturedMouseButton = e.ChangedButton switch
            {
                System.Windows.Input.MouseButton.Left => MouseButton.Left,
                System.Windows.Input.MouseButton.Right => MouseButton.Right,
                System.Windows.Input.MouseButton.Middle => MouseButton.Middle,
                System.Windows.Input.MouseButton.XButton1 => MouseButton.XButton1,
                System.Windows.Input.MouseButton.XButton2 => MouseButton.XButton2,
                _ => null
            };

            if (_capturedMouseButton.HasValue)
            {
                CaptureButton.Content = _capturedMouseButton.Value.ToString();
                _isCapturing = false;
                // Handled only on a successful capture, so this press does not go on to click the
                // button and restart capturing.
                e.Handled = true;
            }
        }

        /// <summary>
        /// An async void handler, so any exception would otherwise go unobserved; the empty catch
        /// ignores failures of the preview playback.
        /// </summary>
        private async void HapticPattern_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var selectedPattern = HapticPatternCombo.SelectedValue as string;
                if (selectedPattern != null && App.HapticClient != null)
                {
                    await App.HapticClient.TriggerHapticAsync(selectedPattern);
                }
            }
            catch { }
        }

        private void CooldownSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider can raise ValueChanged before CooldownText is created. The value is
            // truncated, so 250.7 shows as 250.
            if (CooldownText != null)
            {
                CooldownText.Text = ((int)CooldownSlider.Value).ToString();
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // A capture only counts if it matches the current trigger type.
            var hasInput = (_triggerType == TriggerType.Keyboard && _capturedKey != VirtualKey.None) ||
                          (_triggerType == TriggerType.MouseButton && _capturedMouseButton.HasValue);

            if (!hasInput)
            {
                MessageBox.Show(
                    $"Please capture a {(_triggerType == TriggerType.Keyboard ? "key" : "mouse button")} first.",
                    "Missing Input", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only the field matching TriggerType holds a capture; the other stays None or null.
            // The repeat interval is fixed at 100 ms.
            Mapping = new KeyMapping
            {
                TriggerType = _triggerType,
                TriggerKey = _capturedKey,
                TriggerMouseButton = _capturedMouseButton,
                HapticPattern = HapticPatternCombo.SelectedValue as string ?? "sharp_collision",
                CooldownMs = (int)CooldownSlider.Value,
                RequiredModifier = GetSelectedModifier(),
                TriggerOnHold = HoldRepeatCheck.IsChecked == true,
                HoldRepeatIntervalMs = 100
            };

            // Setting DialogResult returns true to the ShowDialog caller. The caller should read
            // Mapping only in that case.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// ModifierCombo positions 1 to 5 map to modifier keys. Index 0 or any other value gives
        /// null, meaning no modifier is required.
        /// </summary>
        private VirtualKey? GetSelectedModifier()
        {
            return ModifierCombo.SelectedIndex switch
            {
                1 => VirtualKey.Shift,   // VK_SHIFT
                2 => VirtualKey.Control, // VK_CONTROL
                3 => VirtualKey.Alt,     // VK_MENU (alt)
                4 => VirtualKey.LButton, // For mouse: use left mouse as modifier
                5 => VirtualKey.RButton, // For mouse: use right mouse as modifier
                _ => null
            };
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Mapping is left as it was, so the default instance is what remains.
            DialogResult = false;
            Close();
        }
    }
}
