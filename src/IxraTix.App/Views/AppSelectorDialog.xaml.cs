/*
 * Lets the user pick an executable path, either from the running applications or through a file
 * browser. The constructor scans processes that have a main window and skips any path containing a
 * Windows or System32 folder, as well as repeated paths. Each remaining process becomes an AppInfo
 * with its product name (or file name) and icon, and the list is sorted by name. The search box
 * filters that cached list by name or path. Double-click, Select or Browse set SelectedPath and
 * close with true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxraTix.App.Views
{
    public partial class AppSelectorDialog : Window
    {
        public string? SelectedPath { get; private set; }
        /// <summary>
        /// Keeps the full sorted list, so each search filters from it rather than from the
        /// currently shown subset.
        /// </summary>
        private List<AppInfo> _allApps = new();

        public AppSelectorDialog()
        {
            InitializeComponent();
            LoadRunningApplications();
        }

        private void LoadRunningApplications()
        {
            _allApps.Clear();
            // Case-insensitive, so one executable seen under different casing is listed once.
            var processedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Get running processes with valid paths
            foreach (var process in Process.GetProcesses())
            {
                // Reading MainModule can throw for processes this one cannot open; the empty catch
                // skips that process, and finally disposes every process object.
                try
                {
                    // A zero handle means the process has no main window, so background processes
                    // are left out.
                    if (process.MainWindowHandle != IntPtr.Zero)
                    {
                        var processPath = process.MainModule?.FileName;
                        
                        if (!string.IsNullOrEmpty(processPath))
                        {
                            // Skip system apps and duplicates
                            if (processPath.Contains("\\Windows\\", StringComparison.OrdinalIgnoreCase) || 
                                processPath.Contains("\\System32\\", StringComparison.OrdinalIgnoreCase) ||
                                processedPaths.Contains(processPath))
                                continue;

                            processedPaths.Add(processPath);

                            // Get app name from product name
                            var fileInfo = FileVersionInfo.GetVersionInfo(processPath);
                            // When the product name is empty, the file name is used instead:
                            // C:\Games\Foo.exe becomes Foo.
                            var appName = !string.IsNullOrEmpty(fileInfo.ProductName) 
                                ? fileInfo.ProductName 
                                : Path.GetFileNameWithoutExtension(processPath);

                            var appInfo = new AppInfo
                            {
                                Name = appName,
                                Path = processPath,
                                Icon = GetIconFromPath(processPath)
                            };

                            _allApps.Add(appInfo);
                        }
                    }
                }
                catch { }
                finally { process.Dispose(); }
            }

            // Sort and display
            _allApps = _allApps.OrderBy(a => a.Name).ToList();
            AppList.ItemsSource = _allApps;
        }

        private static ImageSource? GetIconFromPath(string path)
        {
            try
            {
                // Any failure during extraction or conversion returns null, and the entry is shown
                // without an icon.
                using var icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
                if (icon != null)
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch { }
            return null;
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both sides are lower-cased to match regardless of case: typing GAME matches a name
            // MyGame or a path containing \games\.
            var searchText = SearchBox.Text.ToLower();
            
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // A blank or whitespace-only search restores the full list.
                AppList.ItemsSource = _allApps;
            }
            else
            {
                var filtered = _allApps.Where(a => 
                    a.Name.ToLower().Contains(searchText) || 
                    a.Path.ToLower().Contains(searchText)
                ).ToList();
                AppList.ItemsSource = filtered;
            }
        }

        private void AppList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Select stays disabled until a row is chosen. The list is reset on every search,
            // which can clear the selection and disable it again.
            SelectButton.IsEnabled = AppList.SelectedItem != null;
        }

        private void AppList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click that leaves no item selected does nothing.
            if (AppList.SelectedItem is AppInfo app)
            {
                SelectedPath = app.Path;
                DialogResult = true;
                Close();
            }
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Executable Files (*.exe)|*.exe|All Files (*.*)|*.*",
                Title = "Select Game Executable"
            };

            // ShowDialog returns a nullable bool; only an explicit true accepts the chosen file,
            // which need not be an .exe under the All Files filter.
            if (dialog.ShowDialog() == true)
            {
                SelectedPath = dialog.FileName;
                DialogResult = true;
                Close();
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            if (AppList.SelectedItem is AppInfo app)
            {
                SelectedPath = app.Path;
                DialogResult = true;
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    /// <summary>
    /// One row of the application list; Icon stays null when no icon could be extracted.
    /// </summary>
    public class AppInfo
    {
        public string Name { get; set; } = "";
        public string Path { get; set; } = "";
        public ImageSource? Icon { get; set; }
    }
}
