using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Simulation d'un salaire, du net au brut ou du brut au net ; le résultat peut être appliqué au salarié.</summary>
public partial class SalarySimulationDialog : Window
{
    public SalarySimulationDialog(SalarySimulationViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // Appliquer ferme la fenêtre avec succès : l'appelant lit alors AppliedSalary.
        viewModel.Applied += (_, _) => DialogResult = true;
    }
}
