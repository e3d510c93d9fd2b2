using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>The FREE component profiles. The name identifies a profile, so a row that never reached the server leaves the grid on its own.</summary>
public partial class ProfileListPage : UserControl
{
    /// <summary>
    /// Deletion goes through the shared confirmation, skipped for a new row.
    /// </summary>
    public ProfileListPage()
    {
        InitializeComponent();
    }

    private void Delete_Click(object sender, RoutedEventArgs e) => ParameterDialogs.DeleteRow(this, sender);
}
