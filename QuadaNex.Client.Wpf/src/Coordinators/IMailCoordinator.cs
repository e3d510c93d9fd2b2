using System.Windows;
using System.Threading.Tasks;
using QuadaNex.Client.Wpf.Services.Mail;

namespace QuadaNex.Client.Wpf.Coordinators;

/// <summary>Pilote l'envoi du courrier : la configuration d'abord, puis le
/// brouillon.</summary>
public interface IMailCoordinator
{
    /// <summary>Ouvre la configuration d'envoi.</summary>
    /// <param name="owner">La fenêtre parente.</param>
    void EditSettings(Window? owner = null);

    /// <summary>Compose un message, après avoir réclamé la configuration au besoin.</summary>
    /// <param name="draft">Le message.</param>
    /// <param name="owner">La fenêtre parente.</param>
    /// <returns><see langword="true"/> s'il a été envoyé.</returns>
    Task<bool> ComposeAsync(MailDraft draft, Window? owner = null);
}
