using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>
/// The print-template management. The page hands its ViewModel a confirmation and the clipboard.
/// </summary>
public partial class PrintTemplatesPage : UserControl
{
    public PrintTemplatesPage()
    {
        InitializeComponent();

        DataContextChanged += (_, _) =>
        {
            if (DataContext is not PrintTemplatesViewModel viewModel)
            {
                return;
            }

            // Dropping the zones of a template asks, because the drawing is lost with them.
            viewModel.Confirm = (message, title) =>
                MessageBox.Show(Window.GetWindow(this), message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning,
                    MessageBoxResult.No) == MessageBoxResult.Yes;

            // Clipboard.SetText can throw when the clipboard is held by another process; the
            // ViewModel receives it as is.
            viewModel.SetClipboard = Clipboard.SetText;
        };
    }
}
