using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>La fiche du dossier ouvert : identité de la société, comptes bancaires, identifiants et logo.</summary>
public partial class CompanyCardView : UserControl
{
    public CompanyCardView(CompanyCardViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // Le logo choisi est une image du poste ; la fiche garde son chemin.
        viewModel.BrowseLogo = () =>
        {
            var dialog = new OpenFileDialog { Filter = "Images (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp" };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                viewModel.LogoPath = dialog.FileName;
            }
        };
    }
}
