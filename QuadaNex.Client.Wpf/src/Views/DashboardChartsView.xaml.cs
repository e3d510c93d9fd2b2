using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels.DashboardCharts;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Le tableau de bord de l'exercice : indicateurs et graphiques de la masse salariale.</summary>
public partial class DashboardChartsView : UserControl
{
    public DashboardChartsView(DashboardChartsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
