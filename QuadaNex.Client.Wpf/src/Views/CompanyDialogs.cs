using System.Windows;
using System.Windows.Controls;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>
/// Les dialogues du dossier, partagés par le démarrage et le menu Dossier : choisir, créer,
/// confirmer une suppression.
/// </summary>
public static class CompanyDialogs
{
    /// <summary>
    /// Choix du dossier à ouvrir. Null : annulé ; <see cref="CompanyChoice.Company"/> null : créer un dossier.
    /// </summary>
    /// <param name="message">Une erreur de chargement à afficher : ouvrir et créer sont alors impossibles.</param>
    /// <param name="isAdmin">Seul un administrateur peut créer un dossier.</param>
    /// <param name="lastUsedId">Le dossier présélectionné quand aucun n'est ouvert.</param>
    /// <param name="deleteCompany">Confirme et supprime un dossier ; null : pas de suppression.</param>
    public static CompanyChoice? Choose(
        IReadOnlyList<CompanyDto> companies,
        Guid? currentId = null,
        Window? owner = null,
        string? message = null,
        bool isAdmin = false,
        Guid? lastUsedId = null,
        Func<CompanyDto, Window, Task<bool>>? deleteCompany = null)
    {
        // Au démarrage (sans fenêtre parente), renoncer au choix ferme l'application.
        var window = new OpenCompanyWindow(companies, currentId, message!, isAdmin, lastUsedId,
            owner is null ? "Quitter" : "Annuler", deleteCompany!);
        if (owner is not null)
        {
            window.Owner = owner;
        }

        return window.ShowDialog() == true ? window.Choice : null;
    }

    /// <summary>Assistant de création d'un dossier ; null si l'utilisateur renonce.</summary>
    /// <param name="isFirstCompany">Aucun dossier n'existe encore.</param>
    public static NewCompanyRequest? NewCompany(bool isFirstCompany, Window? owner = null)
    {
        var window = new NewCompanyWizardWindow(new NewCompanyWizardViewModel(isFirstCompany));
        if (owner is not null)
        {
            window.Owner = owner;
        }

        return window.ShowDialog() == true ? window.Request : null;
    }

    /// <summary>
    /// Confirmation de la suppression d'un dossier : l'utilisateur saisit le nom du dossier.
    /// Rend le nom saisi (vérifié de nouveau par le serveur), ou null si l'utilisateur renonce.
    /// </summary>
    public static string? ConfirmDeletion(CompanyDto company, Window? owner)
    {
        var typed = new TextBox { Margin = new Thickness(0, 8, 0, 0) };
        var delete = new Button
        {
            Content = "Supprimer",
            MinWidth = 90,
            Margin = new Thickness(0, 0, 8, 0),
            IsEnabled = false,
            IsDefault = true,
        };
        var cancel = new Button { Content = "Annuler", MinWidth = 90, IsCancel = true };
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 16, 0, 0),
            Children = { delete, cancel },
        };
        var window = new Window
        {
            Title = "Supprimer le dossier",
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            Content = new StackPanel
            {
                Margin = new Thickness(16),
                MaxWidth = 460,
                Children =
                {
                    new TextBlock
                    {
                        TextWrapping = TextWrapping.Wrap,
                        Text = $"Le dossier « {company.Name} » ({company.Code}) et toutes ses données (salariés, bulletins, " +
                               "déclarations) seront supprimés. Une copie de sauvegarde est faite avant.\n\n" +
                               "Pour confirmer, saisissez le nom du dossier :",
                    },
                    typed,
                    buttons,
                },
            },
        };
        if (owner is not null)
        {
            window.Owner = owner;
        }

        // Le bouton ne s'active que sur le nom exact (casse et espaces autour mis à part).
        typed.TextChanged += (_, _) => delete.IsEnabled =
            string.Equals(typed.Text.Trim(), company.Name.Trim(), StringComparison.CurrentCultureIgnoreCase);
        delete.Click += (_, _) => window.DialogResult = true;
        window.Loaded += (_, _) => typed.Focus();

        return window.ShowDialog() == true ? typed.Text.Trim() : null;
    }
}
