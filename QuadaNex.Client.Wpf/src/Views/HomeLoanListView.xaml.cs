/*
 * Binds the home-loan list to its view model, supplies the editor and confirmation hooks, and
 * sends a double-click or Enter on the grid to the view model's open command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Les crédits logement des salariés (intérêts déductibles de l'IR).</summary>
public partial class HomeLoanListView : UserControl
{
    private readonly HomeLoanListViewModel _viewModel;

    public HomeLoanListView(HomeLoanListViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
        viewModel.ShowEditor = editor => new HomeLoanDialog(editor) { Owner = Window.GetWindow(this) }.ShowDialog() == true;
        viewModel.Confirm = (message, title) => ViewDialogs.Confirm(this, message, title);
    }

    private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Clicks on headers or on empty space below the rows find no DataGridRow and are ignored.
        if (ItemsControl.ContainerFromElement(ItemsGrid, e.OriginalSource as DependencyObject) is not DataGridRow row)
        {
            return;
        }

        // OpenCommand agit sur la sélection : la ligne cliquée est d'abord sélectionnée.
        ItemsGrid.SelectedItem = row.Item;
        _viewModel.OpenCommand.Execute(null);
    }

    private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }

        // Acts on the current selection; marking the key handled stops the grid from also moving
        // to the next row on Enter.
        _viewModel.OpenCommand.Execute(null);
        e.Handled = true;
    }
}
