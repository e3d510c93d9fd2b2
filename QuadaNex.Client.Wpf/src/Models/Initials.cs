namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Initiales d'un nom : la première lettre, en majuscule, de ses deux
/// premiers mots.
/// </summary>
internal static class Initials
{
    /// <summary>
    /// Runs of spaces are skipped, so "  ana  ben sa " gives "AB". An empty or all-space name gives
    /// "". A single word gives one letter.
    /// </summary>
    public static string Of(string name) =>
        string.Concat(name
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Take(2)
            .Select(part => char.ToUpperInvariant(part[0])));
}
