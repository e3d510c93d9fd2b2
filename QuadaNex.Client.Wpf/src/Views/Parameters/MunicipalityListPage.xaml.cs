using System.Windows;
using System.Windows.Controls;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.ViewModels;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>
/// The listing of municipalities, with the import. The import dialog is opened over the listing's service, and once it
/// has brought something in, the listing reports the result.
/// </summary>
public partial class MunicipalityListPage : UserControl
{
    public MunicipalityListPage()
    {
        InitializeComponent();
    }

    private void Import_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not MunicipalityListViewModel list)
        {
            return;
        }

        // The import runs against the listing's own service, so what it brings in lands where the
        // listing reads.
        var dialog = new CommuneImportDialog(new CommuneImportViewModel(list.Service))
        {
            Owner = Window.GetWindow(this)
        };

        // A cancelled dialog, or one closed without a result, reports nothing.
        if (dialog.ShowDialog() != true || dialog.Result is not { } result)
        {
            return;
        }

        list.ReportImport(result);
    }

    private void Delete_Click(object sender, RoutedEventArgs e) => ParameterDialogs.DeleteRow(this, sender);
}
