using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>
/// A company's own reference-element listing : a description and the value that goes on the payslip. The title is bound
/// from the page's ViewModel rather than hard-set, which is why several pages could share one file.
/// </summary>
public partial class ReferenceListPage : UserControl
{
    public ReferenceListPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The same shared ✕ handler as the other listings, so the deletion wording stays identical.
    /// </summary>
    private void Delete_Click(object sender, RoutedEventArgs e) => ParameterDialogs.DeleteRow(this, sender);
}
