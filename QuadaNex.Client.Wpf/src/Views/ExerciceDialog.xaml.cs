using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Ouverture d'un nouvel exercice : dates et libellé ; l'exercice ouvert est alors clôturé.</summary>
public partial class ExerciceDialog : Window
{
    private readonly ExerciceDialogViewModel _viewModel;

    public ExerciceDialog(ExerciceDialogViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Le ViewModel dit pourquoi l'exercice ne peut pas être ouvert ; la fenêtre reste alors ouverte.
        if (_viewModel.Validate() is { } error)
        {
            ErrorText.Text = error;
            return;
        }

        DialogResult = true;
    }
}
