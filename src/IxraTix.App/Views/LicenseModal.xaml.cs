/*
 * Collects a license key in a modal window, asks App.LicenseService to activate it, and closes
 * with DialogResult true on success or false on cancel. When activation reports the key bound to
 * another machine, a transfer panel replaces the error text, and confirming it sends the stored
 * key to TransferLicenseAsync. Each async handler disables its button while its call runs.
 */
using System.Windows;
using Microsoft.Win32;
using IxraTix.Core.Interfaces;

namespace IxraTix.App.Views;

public partial class LicenseModal : Window
{
    // Store the license key for transfer operations
    private string? _currentLicenseKey;
    private string? _conflictingMachineName;

    public LicenseModal()
    {
        InitializeComponent();
    }

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        // Whitespace-only input trims to empty, so it gets the prompt and no service call.
        var key = LicenseKeyInput.Text.Trim();
        if (string.IsNullOrEmpty(key))
        {
            ShowError("Please enter a license key.");
            return;
        }

        // Stored before the call so the transfer handler can reuse it; that handler does nothing
        // while this is null.
        _currentLicenseKey = key;
        ActivateButton.IsEnabled = false;
        ActivateButton.Content = "Activating...";
        // Clears any transfer offer left from an earlier key.
        HideTransferPanel();

        try
        {
            var result = await App.LicenseService.ActivateAsync(key);

            if (result.Success)
            {
                DialogResult = true;
                Close();
            }
            else if (result.Error == "bound_to_other_machine")
            {
                _conflictingMachineName = result.ConflictingMachineName;
                // Falls back to "Unknown Machine" when the result carries no name.
                ShowTransferPanel(result.ConflictingMachineName ?? "Unknown Machine");
            }
            else
            {
                ShowError(GetErrorMessage(result.Error));
            }
        }
        catch (Exception ex)
        {
            ShowError($"Activation failed: {ex.Message}");
        }
        finally
        {
            // Runs after success, failure or exception alike, so the button is always restored.
            ActivateButton.IsEnabled = true;
            ActivateButton.Content = "Activate";
        }
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
        // Keeps the two areas exclusive, since ShowTransferPanel in turn collapses the error text.
        HideTransferPanel();
    }

    private void ShowTransferPanel(string machineName)
    {
        TransferMachineNameText.Text = machineName;
        TransferPanel.Visibility = Visibility.Visible;
        ErrorText.Visibility = Visibility.Collapsed;
    }

    private void HideTransferPanel()
    {
        TransferPanel.Visibility = Visibility.Collapsed;
    }

    private async void TransferConfirm_Click(object sender, RoutedEventArgs e)
    {
        if (_currentLicenseKey == null)
            return;

        TransferConfirmButton.IsEnabled = false;
        TransferConfirmButton.Content = "Transferring...";

        try
        {
            // Uses the key from the last Activate click, not the textbox, so edits made after the
            // conflict are ignored.
            var result = await App.LicenseService.TransferLicenseAsync(_currentLicenseKey);

            if (result.Success)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                ShowError(GetErrorMessage(result.Error));
            }
        }
        catch (Exception ex)
        {
            ShowError($"Transfer failed: {ex.Message}");
        }
        finally
        {
            TransferConfirmButton.IsEnabled = true;
            TransferConfirmButton.Content = "Transfer License";
        }
    }

    private void TransferCancel_Click(object sender, RoutedEventArgs e)
    {
        // The stored key stays set, so a later confirm would still use it.
        HideTransferPanel();
        // Don't close the modal; let the user try a different key
    }

    /// <summary>
    /// Unrecognised codes are shown verbatim; null gives the generic message.
    /// </summary>
    private string GetErrorMessage(string? error) => error switch
    {
        "invalid_key" => "Invalid license key. Please check and try again.",
        "key_revoked" => "This license key has been revoked.",
        "bound_to_other_machine" => "This license is already activated on another machine.",
        "transfer_limit_reached" => "You've reached the maximum of 2 machine transfers this month.",
        _ => error ?? "An unknown error occurred."
    };

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
