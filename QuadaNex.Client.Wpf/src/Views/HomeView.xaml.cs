using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>L'accueil : chiffres du mois, alertes, bulletins à finaliser et raccourcis. Son DataContext est l'AppViewModel.</summary>
public partial class HomeView : UserControl
{
    public HomeView()
    {
        InitializeComponent();
    }

    /// <summary>Un double clic sur un bulletin en attente l'ouvre dans un onglet.</summary>
    private void PendingGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (ItemsControl.ContainerFromElement(PendingGrid, e.OriginalSource as DependencyObject) is not DataGridRow { Item: PendingPayslip pending }
            || DataContext is not AppViewModel app)
        {
            return;
        }

        app.OpenPendingPayslip(pending.Payslip);
    }
}
