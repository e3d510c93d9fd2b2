using System.Windows;

using MessageBox = System.Windows.MessageBox;

using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Mail;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Views.Mail;

namespace QuadaNex.Client.Wpf.Coordinators;

/// <summary>
/// Messagerie sortante : le paramétrage du compte d'envoi et le dialogue de composition.
/// Avertit l'utilisateur du résultat par une notification et, si le brouillon prévoit un suivi,
/// l'exécute : un échec du suivi n'annule pas l'envoi, le message étant déjà parti.
/// </summary>
public sealed class MailCoordinator : IMailCoordinator
{
    private readonly IMailService _mail;
    private readonly INotificationService _notifications;
    private readonly IWorkspaceService? _workspace;

    /// <summary>Câble le service de messagerie, les notifications et, facultativement, l'espace de travail courant.</summary>
    public MailCoordinator(IMailService mail, INotificationService notifications,
                           IWorkspaceService? workspace = null)
    {
        _mail = mail;
        _notifications = notifications;
        _workspace = workspace;
    }

    /// <summary>
    /// Ouvre le dialogue de paramétrage, prérempli avec l'adresse et le nom de la société courante.
    /// </summary>
    public void EditSettings(Window? owner = null)
    {
        var company = _workspace?.CurrentCompany;
        var dialog = new MailSettingsWindow(_mail, company?.Email, company?.Name)
        {
            Owner = Owner(owner)
        };

        if (dialog.ShowDialog() == true)
        {
            _notifications.Success("Les paramètres de messagerie sont enregistrés.", "Messagerie");
        }
    }

    /// <summary>
    /// Compose et envoie le message décrit ; vrai si un e-mail est
    /// effectivement parti (un échec est affiché dans la fenêtre, pas ici).
    /// </summary>
    public async Task<bool> ComposeAsync(MailDraft draft, Window? owner = null)
    {
        // Sending requires account settings; the user is offered setup first.
        if (_mail.Settings is null)
        {
            var setup = MessageBox.Show(Owner(owner),
                "La messagerie n'est pas encore paramétrée : indiquez le compte qui enverra les e-mails.\n\n" +
                "La paramétrer maintenant ?",
                "Messagerie", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (setup != MessageBoxResult.Yes)
            {
                return false;
            }

            EditSettings(owner);
            // The settings dialog may have been cancelled, so they are checked again before
            // composing.
            if (_mail.Settings is null)
            {
                return false;
            }
        }

        var dialog = new MailComposeWindow(_mail, draft) { Owner = Owner(owner) };
        // A non-true result means the user cancelled or the send failed; the window itself reports
        // the failure.
        if (dialog.ShowDialog() != true)
        {
            return false;
        }

        _notifications.Success(
            $"Message envoyé à {string.Join(", ", dialog.SentTo)}.", "E-mail");

        // The follow-up runs only after a successful send. A failure here is only logged and
        // reported, and true is still returned because the mail has gone.
        var onSent = draft.OnSent;
        if (onSent is not null)
        {
            try
            {
                await onSent(dialog.SentTo);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Suivi de l'e-mail envoyé ({Subject}) en échec", draft.Subject);
                _notifications.Warning(
                    $"Le message est parti, mais son suivi n'a pas pu être enregistré : {ex.GetBaseException().Message}", "E-mail");
            }
        }

        return true;
    }

    /// <summary>Fenêtre d'attache d'un dialogue ouvert sans parent explicite : la fenêtre active, sinon la fenêtre principale.</summary>
    private static Window? Owner(Window? owner) =>
        owner ?? System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
        ?? System.Windows.Application.Current?.MainWindow;
}
