using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace QuadaNex.Client.Wpf.Converters;

/// <summary>
/// Charge une image sur disque en <see cref="BitmapImage"/> gelée, sans garder le fichier ouvert,
/// décodée à la largeur demandée (paramètre) pour ne pas mobiliser plus de mémoire que nécessaire.
/// </summary>
public sealed class ImagePathConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A missing, empty or nonexistent path gives no image rather than an exception from the
        // decoder.
        if (value is not string path || string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path))
        {
            return null;
        }

        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the file completely during EndInit, so the file is not kept locked;
            // IgnoreImageCache picks up a replaced file at the same path.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.UriSource = new Uri(path, UriKind.Absolute);
            // A non-numeric or absent parameter leaves decoding at full size.
            if (int.TryParse(parameter as string, out var width))
            {
                bitmap.DecodePixelWidth = width;
            }

            bitmap.EndInit();
            // Freezing makes the bitmap usable from other threads and prevents later changes.
            bitmap.Freeze();
            return bitmap;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
