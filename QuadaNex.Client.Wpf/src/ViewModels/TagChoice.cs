namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// One selectable tag: its label and whether it is ticked.
/// </summary>
public sealed class TagChoice : ObservableBase
{
    private bool _isSelected;

    /// <summary>
    /// Sets the field directly so the initial state raises no change notification.
    /// </summary>
    public TagChoice(string label, bool isSelected)
    {
        _isSelected = isSelected;
        Label = label;
    }

    /// <summary>
    /// Fixed at construction; only the selection can change.
    /// </summary>
    public string Label { get; }

    public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }
}
