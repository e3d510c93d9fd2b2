using System.Windows.Controls;

namespace QuadaNex.Client.Wpf.Views.Controls;

/// <summary>
/// Barre de pagination partagée.
/// </summary>
public partial class PagerBar : UserControl
{
    /// <summary>
    /// Its layout is an empty grid and it has no behaviour of its own.
    /// </summary>
    public PagerBar() => InitializeComponent();
}
