using System.Windows;
using System.Windows.Controls;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>The page that diffs the frozen set in force against the built-in parameters of the application's version, and asks the server to freeze a corrected one.</summary>
public partial class LegalParametersPage : UserControl
{
    public LegalParametersPage()
    {
        InitializeComponent();

        // The ViewModel arrives after construction through binding, so the callbacks are attached
        // each time the DataContext changes, and a context of another type gets none.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is not LegalParametersViewModel viewModel)
            {
                return;
            }

            // The one place where the view reaches outside the ViewModel : a modal editor to author the values, and
            // a confirmation, which are inevitably WPF.
            viewModel.ShowEditor = editor =>
            {
                var dialog = new LegalParametersEditorDialog(editor) { Owner = Window.GetWindow(this) };
                // Closing without saving leaves DialogResult null, which GetValueOrDefault turns
                // into false, the same as a cancel.
                return dialog.ShowDialog().GetValueOrDefault();
            };

            viewModel.Confirm = (message, title) =>
                MessageBox.Show(Window.GetWindow(this), message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning,
                    MessageBoxResult.No) == MessageBoxResult.Yes;
        };
    }
}
