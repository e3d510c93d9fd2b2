using System.Windows;
using System.Windows.Controls;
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
		// Loaded revient à chaque retour sur l'onglet : les dossiers et les comptes ne se chargent
		// qu'une fois. InitializeAsync signale lui-même ses erreurs.
		Loaded -= Initialize;
		await ((AccountManagementViewModel)DataContext).InitializeAsync();
	}
}
