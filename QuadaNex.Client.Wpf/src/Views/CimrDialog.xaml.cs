/*
 * Binds a CimrViewModel. When it raises SaveRequested, DeclarationFiles.Save asks for a .txt path,
 * writes the view model's Content there (an empty file if Content is null) and reports the result
 * through the notification service.
 */
using System.Windows;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Déclaration trimestrielle CIMR : préparation, contrôles et fichier à déposer.</summary>
public partial class CimrDialog : Window
{
    public CimrDialog(CimrViewModel viewModel, INotificationService notifications)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.SaveRequested += (_, _) => DeclarationFiles.Save(this, viewModel.FileName, "Fichier CIMR (*.txt)|*.txt|Tous les fichiers|*.*",
            path => File.WriteAllText(path, viewModel.Content ?? string.Empty), notifications, viewModel.Title);
    }
}
