using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Les prêts et avances d'un salarié, ouverts depuis sa fiche ou la liste des salariés.</summary>
public partial class LoansWindow : Window
{
    public LoansWindow(LoanListViewModel viewModel, string title)
    {
        InitializeComponent();
        Title = title;
        // La liste est la même vue que l'onglet « Prêts et avances », filtrée sur le salarié par son ViewModel.
        Host.Content = new LoanListView(viewModel);
    }
}
