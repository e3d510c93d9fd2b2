using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuadaNex.Client.Wpf.Services.Updates;

/// <summary>Vérifie qu'une mise à jour est disponible, la télécharge puis l'installe.</summary>
public interface IUpdateService
{
    /// <summary>La version de l'application en cours d'exécution.</summary>
    Version CurrentVersion { get; }

    /// <summary>Indique si la vérification est configurée.</summary>
    bool IsConfigured { get; }

    /// <summary>Consulte le manifeste publié.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le manifeste, ou null si aucune version plus récente n'est publiée.</returns>
    Task<UpdateManifest?> CheckAsync(CancellationToken cancellationToken = default);

    /// <summary>Télécharge l'installateur annoncé.</summary>
    /// <param name="manifest">Le manifeste consulté.</param>
    /// <param name="progress">La notification de progression, ou null.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le chemin de l'installateur téléchargé.</returns>
    Task<string> DownloadAsync(
        UpdateManifest manifest, IProgress<UpdateDownloadProgress>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>Lance l'installateur téléchargé.</summary>
    /// <param name="installerPath">Le chemin téléchargé.</param>
    void LaunchInstaller(string installerPath);
}
