using System.Threading;
using System.Threading.Tasks;

namespace QuadaNex.Client.Wpf.Services.Mail;

/// <summary>Envoie le courrier pour le compte de la société.</summary>
public interface IMailService
{
    /// <summary>La configuration en cours.</summary>
    MailSettings Settings { get; }

    /// <summary>Indique si un mot de passe est gardé.</summary>
    bool HasPassword { get; }

    /// <summary>Enregistre la configuration et le mot de passe.</summary>
    /// <param name="settings">La configuration.</param>
    /// <param name="password">Le mot de passe.</param>
    void Save(MailSettings settings, string password);

    /// <summary>Envoie un message.</summary>
    /// <param name="mail">Le message.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Une tâche asynchrone.</returns>
    Task SendAsync(OutgoingMail mail, CancellationToken cancellationToken = default);

    /// <summary>Vérifie la configuration du serveur.</summary>
    /// <param name="settings">La configuration soumise.</param>
    /// <param name="password">Le mot de passe soumis.</param>
    /// <param name="to">L'adresse de l'essai.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Une tâche asynchrone.</returns>
    Task TestAsync(
        MailSettings settings, string password, string to, CancellationToken cancellationToken = default);
}
