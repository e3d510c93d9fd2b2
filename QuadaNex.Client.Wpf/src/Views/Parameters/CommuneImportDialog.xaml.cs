using System.Windows;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>Import des villes et communes : toutes, ou celles que l'on coche.</summary>
public partial class CommuneImportDialog : Window
{
    private readonly CommuneImportViewModel _viewModel;

    /// <summary>Le résultat de l'import, null tant que rien n'a été importé.</summary>
    public ImportMunicipalitiesResultDto? Result { get; private set; }

    public CommuneImportDialog(CommuneImportViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
        // Un import abouti ferme la fenêtre avec son résultat.
        viewModel.Imported += (_, result) =>
        {
            Result = result;
            DialogResult = true;
        };
    }

    private void TickShown_Click(object sender, RoutedEventArgs e) => _viewModel.TickShown(true);

    private void UntickShown_Click(object sender, RoutedEventArgs e) => _viewModel.TickShown(false);
}
