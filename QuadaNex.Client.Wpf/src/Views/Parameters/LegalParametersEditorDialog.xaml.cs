using System.Windows;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>The editor for one frozen set of legal parameters. The dialog closes only when the server has saved — a refusal shows up under the tabs instead.</summary>
public partial class LegalParametersEditorDialog : Window
{
    public LegalParametersEditorDialog(LegalParametersEditorViewModel viewModel)
    {
        InitializeComponent();

        DataContext = viewModel;
        // Setting DialogResult closes the modal and makes ShowDialog return true; nothing else
        // here closes it with success, so a refused save leaves the dialog open.
        viewModel.Saved += (_, _) => DialogResult = true;
    }
}
