/*
 * Binds the exercise list to its view model and gives it two hooks: a modal dialog owned by the
 * hosting window, and a Yes/No confirmation.
 */
using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Les exercices du dossier et leurs périodes : ouverture, clôture, réouverture.</summary>
public partial class ExerciceListView : UserControl
{
    public ExerciceListView(ExerciceListViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // A cancelled or closed dialog yields false.
        viewModel.ShowDialog = dialog => new ExerciceDialog(dialog) { Owner = Window.GetWindow(this) }.ShowDialog() == true;
        viewModel.Confirm = (message, title) => ViewDialogs.Confirm(this, message, title);
    }
}
