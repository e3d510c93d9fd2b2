/*
 * Looks for a newer application version and asks the user before installing it. On agreement, a
 * modal progress window handles the download; if it returns an installer path, the installer is
 * launched and the application shuts down. The interactive flag decides whether the quiet outcomes
 * are reported to the user: not configured, check failed, or already up to date. Failures after
 * the user agrees are always logged and shown.
 */
using System.Windows;

using QuadaNex.Client.Wpf.Services.Updates;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Views;

namespace QuadaNex.Client.Wpf.Coordinators;

/// <summary>Recherche et installation des mises à jour de l'application.</summary>
public sealed class UpdateCoordinator
{
    private readonly IUpdateService _updates;
    private readonly INotificationService _notifications;

    /// <summary>Câble le service de mise à jour et les notifications déjà construits.</summary>
    public UpdateCoordinator(IUpdateService updates, INotificationService notifications)
    {
        _updates = updates;
        _notifications = notifications;
    }

    /// <summary>
    /// Recherche une mise à jour ; en appel automatique, reste muet tant qu'il n'y en a rien à dire (poste non
    /// configuré, serveur injoignable ou application à jour). Propose ensuite l'installation et, sur accord,
    /// télécharge l'installateur, le lance puis ferme l'application.
    /// </summary>
    public async Task CheckAsync(bool interactive, Window? owner = null)
    {
        // Returns before any network call when no manifest is configured. Only an interactive
        // check tells the user why.
        if (!_updates.IsConfigured)
        {
            if (interactive)
            {
                _notifications.Information(
                    "Les mises à jour automatiques ne sont pas configurées sur ce poste (paramètre Updates:ManifestUrl).",
                    "Mise à jour");
            }

            return;
        }

        UpdateManifest? update;
        try
        {
            // A failed check is logged as a warning and shown only when interactive, so an
            // automatic check against an unreachable server stays silent.
            update = await _updates.CheckAsync();
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "Recherche de mise à jour impossible");
            if (interactive)
            {
                _notifications.Warning($"La recherche de mise à jour a échoué : {ex.GetBaseException().Message}", "Mise à jour");
            }

            return;
        }

        // A null manifest means no newer version exists. The current version is shown with three
        // components, for example 2.4.1.
        if (update is null)
        {
            if (interactive)
            {
                _notifications.Success($"Vous utilisez la dernière version ({_updates.CurrentVersion.ToString(3)}).", "Mise à jour");
            }

            return;
        }

        var notes = string.IsNullOrWhiteSpace(update.Changelog) ? string.Empty : $"\n\nNotes de version :\n{update.Changelog.Trim()}";
        // Without an explicit owner, both the prompt and the progress window attach to the main
        // window.
        var owned = owner ?? System.Windows.Application.Current.MainWindow;
        if (System.Windows.MessageBox.Show(owned,
                $"La version {update.Version} de QuadaNex est disponible (vous avez la {_updates.CurrentVersion.ToString(3)}).{notes}\n\n" +
                "L'installer maintenant ? Enregistrez d'abord votre travail : l'application sera fermée puis relancée.",
                "Mise à jour", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes) != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            var progress = new UpdateDownloadWindow(_updates, update) { Owner = owned };
            progress.ShowDialog();

            // The window keeps a download failure instead of throwing it. Rethrowing it here sends
            // it to the catch below, so it is logged and shown the same way as a launch failure.
            if (progress.Error is { } error)
            {
                throw error;
            }

            // No error and no path means the user cancelled the download, so this case is only
            // logged.
            if (progress.InstallerPath is null)
            {
                Serilog.Log.Information("Mise à jour {Version} annulée par l'utilisateur", update.Version);
                return;
            }

            // Shutdown runs only after a successful launch. If LaunchInstaller throws, the
            // application stays open and the error is reported.
            _updates.LaunchInstaller(progress.InstallerPath);
            System.Windows.Application.Current.Shutdown();
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Mise à jour {Version} en échec", update.Version);
            _notifications.Error($"La mise à jour n'a pas pu être installée : {ex.GetBaseException().Message}", "Mise à jour");
        }
    }
}
