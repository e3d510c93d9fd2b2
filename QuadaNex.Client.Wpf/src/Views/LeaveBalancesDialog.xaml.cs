/*
 * Hosts the leave-balance grid and turns the view-model's ExportRequested event into a save-file
 * prompt. It writes the workbook bytes from the view-model to the chosen path and reports success
 * or a write failure through the notification service, titled with the view-model's Title.
 */
using System.Windows;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.ViewModels;
using Microsoft.Win32;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Modal leave-balance grid.</summary>
public partial class LeaveBalancesDialog : Window
{
    public LeaveBalancesDialog(LeaveBalancesViewModel viewModel, INotificationService notifications)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.ExportRequested += (_, _) =>
        {
            var dialog = new SaveFileDialog
            {
                FileName = string.Concat(viewModel.ExportFileName.Split(System.IO.Path.GetInvalidFileNameChars())),
                Filter = "Classeur Excel (*.xlsx)|*.xlsx",
                DefaultExt = ".xlsx",
            };
            // ShowDialog returns false or null when the prompt is cancelled or closed, and then
            // nothing is generated or written.
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            // A file still open elsewhere or a folder without write access is reported; any other
            // failure propagates out of the handler.
            try
            {
                // The workbook is built only after a path has been chosen, so cancelling costs
                // nothing.
                System.IO.File.WriteAllBytes(dialog.FileName, viewModel.Workbook());
                notifications.Success("Exporté : " + System.IO.Path.GetFileName(dialog.FileName), viewModel.Title);
            }
            catch (System.Exception ex) when (ex is System.IO.IOException or System.UnauthorizedAccessException)
            {
                notifications.Error("Impossible d'écrire le fichier (est-il ouvert dans Excel ?) : " + ex.Message, viewModel.Title);
            }
        };
    }
}
