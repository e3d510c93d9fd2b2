using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Views;

namespace QuadaNex.Client.Wpf.Services;

/// <summary>
/// Renouvellement de session quand le jeton expire pendant l'utilisation : l'opérateur ressaisit
/// son mot de passe via <see cref="LoginWindow"/>, puis l'action interrompue est rejouée.
/// </summary>
public sealed class SessionRenewal(IServiceProvider services, SecuritySession session, string connectionDescription)
{
    /// <summary>
    /// Autorise l'ouverture de la fenêtre de connexion lors d'un renouvellement.
    /// </summary>
    internal static bool PromptsForPassword { get; set; } = true;

    // Une seule fenêtre à la fois : deux requêtes expirées en vol ne doivent pas ouvrir deux
    // connexions.
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Active le renouvellement interactif pour cette session.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Redemande le mot de passe pour remplacer <paramref name="expiredToken"/> ; vrai si un nouveau
    /// jeton est disponible.
    /// </summary>
    public async Task<bool> RenewAsync(string? expiredToken)
    {
        // Renewal needs an expired token to compare against; without one there is no way to tell
        // whether another caller already renewed.
        if (!PromptsForPassword || !Enabled || expiredToken is null)
        {
            return false;
        }

        // ConfigureAwait(false) is fine because all UI work goes through the dispatcher below.
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // Deux requêtes peuvent expirer ensemble ; seule la première ouvre la fenêtre,
            // les suivantes re-essaient avec le jeton que la première vient d'obtenir.
            if (session.Token != expiredToken)
            {
                // Another caller already replaced the token; succeed only if that left a usable
                // one.
                return session.Token is not null;
            }

            var userName = session.Account?.UserName;
            if (userName is null)
            {
                return false;
            }

            Dispatcher? dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is null)
            {
                return false;
            }

            var accounts = services.GetRequiredService<IAccountService>();
            // The login window has to be created and shown on the UI thread, whatever thread this
            // continuation runs on.
            return await dispatcher.InvokeAsync(() =>
            {
                var login = new LoginWindow(accounts, session, connectionDescription, userName);
                // Modale à la fenêtre active, à défaut à la fenêtre principale.
                Window? opener = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                    ?? System.Windows.Application.Current.MainWindow;
                // The check against the login window itself keeps it from becoming its own owner,
                // which WPF rejects.
                if (opener is { IsVisible: true } && opener != login)
                {
                    login.Owner = opener;
                    login.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                // A cancelled or closed dialog returns false, and the caller then rethrows the
                // original authentication error.
                return login.ShowDialog() is true;
            });
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Exécute <paramref name="action"/> ; si elle échoue sur un jeton périmé,
    /// redemande le mot de passe puis rejoue l'action une seule fois, pour que l'opérateur n'ait
    /// pas à relancer.
    /// </summary>
    public async Task<T> RunAsync<T>(Func<Task<T>> action)
    {
        // The token is captured before the call so that renewal can tell whether it has since been
        // replaced.
        var tokenBefore = session.Token;
        try
        {
            return await action();
        }
        catch (AuthenticationRequiredException) when (PromptsForPassword && Enabled && tokenBefore is not null)
        {
            if (!await RenewAsync(tokenBefore))
            {
                throw;
            }
        }

        // The retry runs at most once; a second AuthenticationRequiredException propagates to the
        // caller.
        return await action();
    }

    /// <summary>
    /// The untyped overload wraps the action to reuse the same single-retry logic.
    /// </summary>
    public Task RunAsync(Func<Task> action) => RunAsync<bool>(async () => { await action(); return true; });
}

/// <summary>
/// Exécute un traitement sous la garde de <see cref="SessionRenewal"/>.
/// </summary>
internal sealed class SessionRenewalDecorator<TInput, TResult>(IHandler<TInput, TResult> inner, SessionRenewal renewal) : IHandler<TInput, TResult>
    where TInput : class
{
    /// <summary>
    /// The same input and cancellation token are passed again when the call is retried after
    /// renewal.
    /// </summary>
    public Task<TResult> HandleAsync(TInput input, CancellationToken cancellationToken = default) =>
        renewal.RunAsync(() => inner.HandleAsync(input, cancellationToken));
}

/// <summary>Libellé affichable et valeur sous-jacente d'une option (n'importe quel type de valeur).</summary>
public sealed record OptionItem<T>(T Value, string Label);
