using System.Windows;
using Microsoft.Win32;
using QuadaNex.Client.Wpf.Services.Notifications;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>L'enregistrement d'un fichier de déclaration, commun aux fenêtres de déclaration.</summary>
internal static class DeclarationFiles
{
    /// <summary>Demande l'emplacement, écrit le fichier et le signale ; une annulation n'écrit rien.</summary>
    public static void Save(Window owner, string fileName, string filter, Action<string> write,
        INotificationService notifications, string title)
    {
        var dialog = new SaveFileDialog
        {
            FileName = string.Concat(fileName.Split(Path.GetInvalidFileNameChars())),
            Filter = filter,
        };
        if (dialog.ShowDialog(owner) != true)
        {
            return;
        }

        try
        {
            write(dialog.FileName);
            notifications.Success("Enregistré : " + Path.GetFileName(dialog.FileName), title);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            notifications.Error("Impossible d'écrire le fichier : " + exception.Message, title);
        }
    }
}
