using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

public partial class AccountManagementView
{
	public AccountManagementView(AccountManagementViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
		Loaded += Initialize;
	}

	private async void Initialize(object sender, RoutedEventArgs e)
	{
		// Delays the startup update check so the window can finish appearing first.
		await Task.Delay(1500);

		// Errors are swallowed because a failed update check must not affect the view; a view with
		// no window skips the check.
		try { await Window.GetWindow(this)?.FindResource<UpdateCoordinator>().CheckStartupAsync()!; }
		catch (Exception) { }
	}
}
