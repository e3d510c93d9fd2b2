/*
 * Binds a period's payslip list to its view model and supplies every UI hook it calls:
 * confirmation, the copy-previous question, the range and employee dialogs, and the save and open
 * file pickers. The grid's multi-selection is passed to the view model on each change. A
 * double-click or Enter runs the open command on the selected payslip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Les bulletins d'une période : création, calcul, statuts, impressions et états.</summary>
public partial class PayslipListView : UserControl
{
    private readonly PayslipListViewModel _viewModel;

    public PayslipListView(PayslipListViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
        viewModel.Confirm = (message, title) => ViewDialogs.Confirm(this, message, title);
        // Oui : reprendre les salariés de la période précédente ; Non : partir de zéro ; Annuler : ne rien créer.
        viewModel.AskCopyPrevious = () => MessageBox.Show(Window.GetWindow(this),
                "Reprendre les salariés et les éléments de la période précédente ?", viewModel.Title,
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes) switch
            {
                MessageBoxResult.Yes => true,
                MessageBoxResult.No => false,
                _ => null,
            };
        // Each dialog hook returns true only when its dialog closes with DialogResult true.
        viewModel.ChooseStatementRange = range =>
            new StatementRangeDialog(range) { Owner = Window.GetWindow(this) }.ShowDialog() == true;
        viewModel.ChooseEmployee = choice =>
            new PayslipForEmployeeDialog(choice) { Owner = Window.GetWindow(this) }.ShowDialog() == true;
        // Both pickers return null when the user cancels.
        viewModel.PickSavePath = name => ViewDialogs.PickSavePath(this, name);
        viewModel.PickOpenPath = () => ViewDialogs.PickOpenPath(this);
    }

    /// <summary>Les actions groupées portent sur la sélection de la grille.</summary>
    private void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
        _viewModel.SetSelection(ItemsGrid.SelectedItems.OfType<PayslipSummaryDto>());

    private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Clicks outside any row are ignored.
        if (ItemsControl.ContainerFromElement(ItemsGrid, e.OriginalSource as DependencyObject) is not DataGridRow row)
        {
            return;
        }

        // OpenCommand acts on the selection, so the clicked row is selected first.
        ItemsGrid.SelectedItem = row.Item;
        _viewModel.OpenCommand.Execute(null);
    }

    private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }

        // Handled here so that Enter does not also move the grid to the next row.
        _viewModel.OpenCommand.Execute(null);
        e.Handled = true;
    }
}
