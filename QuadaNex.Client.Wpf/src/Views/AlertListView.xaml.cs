/*
 * Alert list in which double-clicking a row or pressing Enter in the grid runs OpenCommand. Both
 * handlers do nothing when DataContext is not an AlertListViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

public partial class AlertListView : UserControl
{
	public AlertListView(AlertListViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}

	private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
		// Clicks outside a row are ignored; the clicked row becomes the selection before
		// OpenCommand runs.
		if (ItemsControl.ContainerFromElement(Grid, (DependencyObject)e.OriginalSource) is not DataGridRow { Item: var item } ||
			DataContext is not AlertListViewModel viewModel)
		{
			return;
		}

		Grid.SelectedItem = item;
		viewModel.OpenCommand.Execute(null);
	}

	private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key != Key.Return || DataContext is not AlertListViewModel viewModel)
		{
			return;
		}

		viewModel.OpenCommand.Execute(null);
		// Marking Enter handled stops the DataGrid's default move to the next row.
		e.Handled = true;
	}
}
