/*
 * Binds a DamancomViewModel and answers its two requests. OpenRequested loads a DAMANCOM
 * pre-filled file that the user picks. SaveRequested writes the completed Content to a chosen file
 * through DeclarationFiles.Save.
 */
using System.Windows;
using Microsoft.Win32;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Déclaration mensuelle CNSS : le préétabli reçu de DAMANCOM est complété et enregistré.</summary>
public partial class DamancomDialog : Window
{
    public DamancomDialog(DamancomViewModel viewModel, INotificationService notifications)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.OpenRequested += async (_, _) =>
        {
            var dialog = new OpenFileDialog { Filter = "Préétabli DAMANCOM (*.txt)|*.txt|Tous les fichiers|*.*" };
            // Cancelling the picker leaves the view model untouched; otherwise the chosen path
            // goes to LoadAsync.
            if (dialog.ShowDialog(this) == true)
            {
                await viewModel.LoadAsync(dialog.FileName);
            }
        };
        // A null Content is written as an empty file.
        viewModel.SaveRequested += (_, _) => DeclarationFiles.Save(this, viewModel.FileName, "Bordereau BDS (*.txt)|*.txt|Tous les fichiers|*.*",
            path => File.WriteAllText(path, viewModel.Content ?? string.Empty), notifications, viewModel.Title);
    }
}
