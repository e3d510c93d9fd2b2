/*
 * Turns a display name into up to two uppercase initials for an avatar. Any non-string value gives
 * an empty string.
 */
using System.Windows.Data;

namespace QuadaNex.Client.Wpf.Converters;

/// <summary>Réduit un nom complet à ses deux premières initiales pour l'avatar.</summary>
public sealed class InitialsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not string name)
        {
            return string.Empty;
        }

        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2);
        // Repeated spaces are dropped by RemoveEmptyEntries, so each part has a first character:
        // "jean  paul martin" gives "JP", and a blank name gives "".
        return string.Concat(parts.Select(part => char.ToUpperInvariant(part[0])));
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
