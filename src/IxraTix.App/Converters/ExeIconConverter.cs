/*
 * Turns a string path into a frozen WPF bitmap of the icon Windows associates with that file, for
 * one-way bindings. Each outcome is stored per path in a static dictionary shared by all
 * instances, so later lookups of the same path skip the file system. This includes a missing file
 * or a failed extraction.
 */
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

// ReSharper disable InconsistentNaming

namespace IxraTix.App.Converters;

/// <summary>
/// Converts an exe file path to its associated Windows icon as a WPF ImageSource.
/// Results are cached to avoid repeated icon extraction.
/// </summary>
public class ExeIconConverter : IValueConverter
{
    private static readonly Dictionary<string, ImageSource?> _iconCache = new();

    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Values that are not strings, and empty strings, return null without touching the cache.
        if (value is not string exePath || string.IsNullOrEmpty(exePath))
            return null;

        // A cached null is returned here as well, so a path that failed once is never retried.
        if (_iconCache.TryGetValue(exePath, out var cached))
            return cached;

        try
        {
            if (!File.Exists(exePath))
            {
                _iconCache[exePath] = null;
                return null;
            }

            using var icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);
            if (icon == null)
            {
                _iconCache[exePath] = null;
                return null;
            }

            var bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

            // Freezing makes the bitmap read-only, so one cached object can be handed to many
            // bindings.
            bitmapSource.Freeze();
            _iconCache[exePath] = bitmapSource;
            return bitmapSource;
        }
        catch
        {
            _iconCache[exePath] = null;
            return null;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
