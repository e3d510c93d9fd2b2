using System.Diagnostics;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace QuadaNex.Client.Wpf.Services.Updates;

/// <summary>
/// Mises à jour de l'application : le manifeste publié à l'adresse <c>Updates:ManifestUrl</c>
/// annonce la dernière version, l'adresse de son installateur et l'empreinte SHA-256 de celui-ci.
/// <para>
/// Le service a son propre <see cref="HttpClient"/> : celui du mode serveur est dirigé vers l'API
/// et porte le jeton de session, qui n'a rien à faire chez l'hébergeur des mises à jour.
/// </para>
/// </summary>
public sealed class UpdateService : IUpdateService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromMinutes(30) };
    private readonly string? _manifestUrl;

    public UpdateService(IConfiguration configuration) => _manifestUrl = configuration["Updates:ManifestUrl"];

    /// <inheritdoc />
    public Version CurrentVersion { get; } = typeof(UpdateService).Assembly.GetName().Version ?? new Version(0, 1, 0);

    /// <inheritdoc />
    public bool IsConfigured => !string.IsNullOrWhiteSpace(_manifestUrl);

    /// <inheritdoc />
    public async Task<UpdateManifest?> CheckAsync(CancellationToken cancellationToken = default)
    {
        if (!IsConfigured)
        {
            throw new InvalidOperationException("Les mises à jour ne sont pas configurées (paramètre Updates:ManifestUrl).");
        }

        var manifest = await _http.GetFromJsonAsync<UpdateManifest>(_manifestUrl, JsonOptions, cancellationToken)
            ?? throw new InvalidDataException("Le manifeste de mise à jour est vide.");
        if (string.IsNullOrWhiteSpace(manifest.Url) || !Version.TryParse(manifest.Version, out var published))
        {
            throw new InvalidDataException("Le manifeste de mise à jour est illisible (version ou adresse manquante).");
        }

        // Une adresse relative s'entend par rapport au manifeste.
        var url = new Uri(new Uri(_manifestUrl!), manifest.Url).ToString();
        return Normalize(published) > Normalize(CurrentVersion) ? manifest with { Url = url } : null;
    }

    /// <inheritdoc />
    public async Task<string> DownloadAsync(
        UpdateManifest manifest, IProgress<UpdateDownloadProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var folder = Path.Combine(Path.GetTempPath(), "QuadaNex", "Updates");
        Directory.CreateDirectory(folder);
        var name = Path.GetFileName(new Uri(manifest.Url).LocalPath);
        var path = Path.Combine(folder, string.IsNullOrWhiteSpace(name) ? $"QuadaNex-{manifest.Version}.exe" : name);

        try
        {
            using (var response = await _http.GetAsync(manifest.Url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
                var total = response.Content.Headers.ContentLength;
                await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
                await using var target = File.Create(path);
                var buffer = new byte[81920];
                long received = 0;
                int read;
                progress?.Report(new UpdateDownloadProgress(0, total));
                while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                    received += read;
                    progress?.Report(new UpdateDownloadProgress(received, total));
                }
            }

            // L'installateur n'est rendu que si son empreinte est celle qu'annonce le manifeste.
            progress?.Report(new UpdateDownloadProgress(new FileInfo(path).Length, new FileInfo(path).Length, IsVerifying: true));
            string actual;
            await using (var file = File.OpenRead(path))
            {
                actual = Convert.ToHexString(await SHA256.HashDataAsync(file, cancellationToken));
            }

            if (!string.Equals(actual, manifest.Sha256?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(
                    "Le fichier téléchargé ne correspond pas à l'empreinte SHA-256 annoncée : il n'a pas été installé.");
            }

            return path;
        }
        catch
        {
            // Téléchargement annulé, interrompu ou refusé : rien d'inachevé ne reste sur le disque.
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            throw;
        }
    }

    /// <inheritdoc />
    public void LaunchInstaller(string installerPath) =>
        Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true });

    /// <summary>Les composantes absentes comptent pour zéro (1.2.3 = 1.2.3.0).</summary>
    private static Version Normalize(Version version) =>
        new(version.Major, version.Minor, Math.Max(0, version.Build), Math.Max(0, version.Revision));
}
