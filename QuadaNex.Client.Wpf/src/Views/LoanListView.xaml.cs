/*
 * Hosts the loan list and supplies the view-model's ShowEditor and Confirm callbacks as modal
 * windows owned by the containing window. A double-click on a row or the Enter key runs
 * OpenCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

public partial class LoanListView : UserControl
{
    private readonly LoanListViewModel _viewModel;

    public LoanListView(LoanListViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
        // The dialogs are created here, in the view, so the view-model stays WPF-free.
        viewModel.ShowEditor = editor =>
            new LoanDialog(editor) { Owner = Window.GetWindow(this) }.ShowDialog() == true;
        viewModel.Confirm = (message, title) =>
            MessageBox.Show(Window.GetWindow(this), message, title, MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes;
    }

    /// <summary>
    /// Clicks that do not land inside a row, such as on a header or an empty area, find no
    /// DataGridRow and are ignored.
    /// </summary>
    private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Double-clicking a row edits it.
        if (ItemsControl.ContainerFromElement(ItemsGrid, e.OriginalSource as DependencyObject) is not DataGridRow row)
        {
            return;
        }

        // The clicked row is selected first, so OpenCommand works on that row rather than the
        // previous selection.
        ItemsGrid.SelectedItem = row.Item;
        _viewModel.OpenCommand.Execute(null);
    }

    private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }

        _viewModel.OpenCommand.Execute(null);
        // Marking the key handled keeps the grid from also acting on Enter itself.
        e.Handled = true;
    }
}
