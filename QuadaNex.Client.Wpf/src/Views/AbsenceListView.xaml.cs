/*
 * Hosts the absence list and gives its view model the dialogs it calls: an editor dialog and a
 * Yes/No confirmation. Double-click on a row or Enter runs OpenCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

public partial class AbsenceListView : UserControl
{
	private readonly AbsenceListViewModel _viewModel;

	public AbsenceListView(AbsenceListViewModel viewModel)
	{
		InitializeComponent();
		DataContext = _viewModel = viewModel;
		// ShowEditor returns true only when the dialog closes with DialogResult true.
		viewModel.ShowEditor = editor => new AbsenceDialog(editor) { Owner = Window.GetWindow(this) }.ShowDialog() == true;
		// The confirmation defaults to No, and only Yes returns true.
		viewModel.Confirm = (message, title) => MessageBox.Show(Window.GetWindow(this), message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
	}

	private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
		// Clicks on headers or empty space have no row and are ignored; the clicked row is
		// selected before OpenCommand runs.
		if (ItemsControl.ContainerFromElement(ItemsGrid, (DependencyObject)e.OriginalSource) is not DataGridRow { Item: var item })
		{
			return;
		}

		ItemsGrid.SelectedItem = item;
		_viewModel.OpenCommand.Execute(null);
	}

	private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key != Key.Return)
		{
			return;
		}

		_viewModel.OpenCommand.Execute(null);
		e.Handled = true;
	}
}
