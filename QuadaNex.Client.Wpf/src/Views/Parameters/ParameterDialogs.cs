using System.Windows;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>
/// The confirmation the listings of the parameter directory share : an element already used on a payslip is switched
/// off rather than deleted, and the question says so before the ✕ acts.
/// </summary>
internal static class ParameterDialogs
{
    public static bool ConfirmDelete(DependencyObject owner, string name) =>
        MessageBox.Show(
            Window.GetWindow(owner),
            $"Supprimer « {name} » ?\n\nUn élément déjà utilisé sur des bulletins est désactivé, pas supprimé.",
            "Paramétrage",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning,
            MessageBoxResult.No) == MessageBoxResult.Yes;

    /// <summary>The action every listing's ✕ runs. A row the server has not kept yet leaves without asking.</summary>
    public static void DeleteRow(FrameworkElement page, object? sender)
    {
        // Any other page context or row type makes the ✕ do nothing rather than throw; the sender
        // is assumed to be a FrameworkElement.
        if (page.DataContext is not IEditableListPage list ||
            ((FrameworkElement)sender!).DataContext is not IEditableRow row)
        {
            return;
        }

        // Checked before asking, so the user is never asked about a delete the command would
        // refuse.
        if (!list.DeleteCommand.CanExecute(row))
        {
            return;
        }

        // Only rows the server already holds are confirmed, since only those can have been used on
        // a payslip.
        if (!row.IsNew && !ConfirmDelete(page, list.Describe(row)))
        {
            return;
        }

        list.DeleteCommand.Execute(row);
    }
}
