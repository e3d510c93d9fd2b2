using System.Data.Common;
using Microsoft.Win32;

namespace QuadaNex.Client.Wpf.Services;

/// <summary>
/// Choix de mode propre à ce poste : ce réglage décide de la chaîne de connexion à utiliser.
/// <para>
/// Stocké dans le Registre de l'utilisateur Windows (HKCU), comme la dernière société de travail :
/// le réglage ne concerne que ce poste.
/// </para>
/// </summary>
public sealed record ConnectionSettings(ClientMode Mode, string ApiBaseUrl)
{
    /// <summary>Adresse du service sur une installation en développement.</summary>
    public const string DefaultApiBaseUrl = "https://localhost:5001/";

    private const string KeyPath = @"Software\QuadaNex\Client";
    private const string ModeValue = "ConnectionMode";
    private const string ApiBaseUrlValue = "ApiBaseUrl";

    /// <summary>Défaut local quand rien n'a été choisi.</summary>
    public static ConnectionSettings Default { get; } = new(ClientMode.Local, DefaultApiBaseUrl);

    /// <summary>Lit les réglages stockés ; retombe sur le défaut local si rien n'est mémorisé ou si le Registre est illisible.</summary>
    public static ConnectionSettings Load()
    {
        try
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(KeyPath);
            // No key means nothing was ever saved on this machine for this user.
            if (key is null)
            {
                return Default;
            }

            // Valeur inconnue ou altérée : on retombe sur le local plutôt que de refuser de démarrer.
            ClientMode mode = Enum.TryParse(key.GetValue(ModeValue) as string, out ClientMode parsed)
                ? parsed
                : ClientMode.Local;

            // Ne pas rejouer une adresse écrite dans un format invalide.
            string? url = key.GetValue(ApiBaseUrlValue) as string;
            // Only absolute http or https addresses are kept; anything else falls back to the
            // default address while the stored mode is still honoured.
            bool httpScheme = Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

            return new ConnectionSettings(mode, httpScheme ? url! : DefaultApiBaseUrl);
        }
        catch (Exception exception) when (exception is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return Default;
        }
    }

    /// <summary>Mémorise les réglages ; l'application en cours n'est pas reconfigurée (redémarrage requis).</summary>
    public void Save()
    {
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath);
        // The mode is stored by enum name, so renaming a ClientMode member makes existing stored
        // values fall back to Local on load.
        key.SetValue(ModeValue, Mode.ToString(), RegistryValueKind.String);
        key.SetValue(ApiBaseUrlValue, ApiBaseUrl, RegistryValueKind.String);
    }

    /// <summary>
    /// Ce que l'écran de connexion montre pour l'état courant : le serveur visé, ou la base locale
    /// qui servira.
    /// </summary>
    public string Describe(string? localConnectionString)
    {
        if (Mode == ClientMode.Remote)
        {
            return "Serveur : " + ApiBaseUrl.TrimEnd('/');
        }

        // With no connection string the local mode runs on an in-memory base, which the message
        // warns about.
        if (string.IsNullOrWhiteSpace(localConnectionString))
        {
            return "Mono-poste · base en mémoire (données perdues à la fermeture)";
        }

        // Le nom de la base et son emplacement révèlent quelle base a été retenue.
        try
        {
            // A malformed connection string throws ArgumentException here, caught below to fall
            // back to a bare label.
            var builder = new DbConnectionStringBuilder { ConnectionString = localConnectionString };
            string? host = FirstText(builder, "Data Source", "Server", "Address", "Addr");
            string? database = FirstText(builder, "Initial Catalog", "Database");
            return database is null
                ? "Mono-poste · " + (host ?? "base locale")
                : "Mono-poste · " + database + (host is null ? string.Empty : " sur " + host);
        }
        catch (ArgumentException)
        {
            return "Mono-poste";
        }
    }

    /// <summary>
    /// Première valeur textuelle non vide parmi les clés candidates, selon l'ordre fourni (les moteurs
    /// n'utilisent pas les mêmes noms : <c>Data Source</c> pour SQLite/SQL Server, <c>Server</c> pour
    /// MySQL/PostgreSQL...).
    /// </summary>
    internal static string? FirstText(DbConnectionStringBuilder builder, params string[] keys)
    {
        // Order matters: the first candidate key holding non-blank text wins, so an earlier
        // synonym takes precedence over a later one.
        return keys.Select(k => builder.TryGetValue(k, out object? v) ? v?.ToString() : null)
            .FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
    }
}
