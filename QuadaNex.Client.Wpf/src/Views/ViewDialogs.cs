using System.Windows;
using Microsoft.Win32;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Les fenêtres simples que les vues branchent sur les crochets de leurs ViewModels.</summary>
internal static class ViewDialogs
{
    /// <summary>Oui/Non, Non par défaut : Entrée ne confirme pas par mégarde.</summary>
    public static bool Confirm(DependencyObject view, string message, string title) =>
        MessageBox.Show(Window.GetWindow(view), message, title, MessageBoxButton.YesNo, MessageBoxImage.Question,
            MessageBoxResult.No) == MessageBoxResult.Yes;

    /// <summary>Emplacement d'enregistrement proposé sous le nom suggéré ; null si l'on annule.</summary>
    public static string? PickSavePath(DependencyObject view, string suggestedName)
    {
        var extension = Path.GetExtension(suggestedName);
        var dialog = new SaveFileDialog
        {
            FileName = string.Concat(suggestedName.Split(Path.GetInvalidFileNameChars())),
            Filter = extension.Equals(".xlsx", StringComparison.OrdinalIgnoreCase)
                ? "Classeur Excel (*.xlsx)|*.xlsx"
                : extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase)
                    ? "Document PDF (*.pdf)|*.pdf"
                    : "Tous les fichiers|*.*",
            DefaultExt = extension,
        };
        return dialog.ShowDialog(Window.GetWindow(view)) == true ? dialog.FileName : null;
    }

    /// <summary>Classeur Excel à importer ; null si l'on annule.</summary>
    public static string? PickOpenPath(DependencyObject view)
    {
        var dialog = new OpenFileDialog { Filter = "Classeur Excel (*.xlsx)|*.xlsx" };
        return dialog.ShowDialog(Window.GetWindow(view)) == true ? dialog.FileName : null;
    }

    /// <summary>Les prêts d'un salarié, dans une fenêtre à part.</summary>
    public static void ShowLoans(DependencyObject view, LoanListViewModel loans, string title) =>
        new LoansWindow(loans, title) { Owner = Window.GetWindow(view) }.ShowDialog();
}
