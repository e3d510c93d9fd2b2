using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Choix des mois couverts par un état (journal, CNSS, virements) et de sa présentation.</summary>
public partial class StatementRangeDialog : Window
{
    public StatementRangeDialog(StatementRangeViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // DialogResult ferme la fenêtre ; vrai quand la plage est confirmée.
        viewModel.CloseRequested += (_, confirmed) => DialogResult = confirmed;
    }
}
