using QuadaNex.Client.Wpf.Services.Notifications;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>One figure of the law, shown in the central table.</summary>
public sealed record LegalFigureRow(string Label, string Value, string? Extra = null, string? Hint = null)
{
    /// <summary>
    /// Empty and null are treated alike, so the view hides the extra value either way.
    /// </summary>
    public bool HasExtra => !string.IsNullOrEmpty(Extra);
    public bool HasHint => !string.IsNullOrEmpty(Hint);
}
