using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>La liste des salariés : recherche, filtres, pages, et les actions sur la sélection.</summary>
public partial class EmployeeListView : UserControl
{
    private readonly EmployeeListViewModel _viewModel;

    public EmployeeListView(EmployeeListViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
        viewModel.PickSavePath = name => ViewDialogs.PickSavePath(this, name);
        viewModel.PickOpenPath = () => ViewDialogs.PickOpenPath(this);
        viewModel.Confirm = (message, title) => ViewDialogs.Confirm(this, message, title);
        viewModel.ShowLoans = (loans, title) => ViewDialogs.ShowLoans(this, loans, title);
    }

    /// <summary>La sélection multiple (attestations, suppression) suit celle de la grille.</summary>
    private void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
        _viewModel.SetSelection(ItemsGrid.SelectedItems.OfType<EmployeeSummaryDto>());

    private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Seul un double clic sur une ligne l'ouvre ; l'en-tête et le vide sont ignorés.
        if (ItemsControl.ContainerFromElement(ItemsGrid, e.OriginalSource as DependencyObject) is not DataGridRow row)
        {
            return;
        }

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
        e.Handled = true;
    }
}
