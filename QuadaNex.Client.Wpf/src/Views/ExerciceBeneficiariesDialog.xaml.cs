using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Plans d'épargne et stock-options d'un exercice, repris par l'état 9421.</summary>
public partial class ExerciceBeneficiariesDialog : Window
{
    public ExerciceBeneficiariesDialog(ExerciceBeneficiariesViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
