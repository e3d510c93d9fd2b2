using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Serilog;

namespace QuadaNex.Client.Wpf.Services.Mail;

/// <summary>
/// Paramètres de messagerie conservés sur le poste : un mot de passe SMTP en clair dans un
/// fichier de configuration serait une fuite évidente, il est donc chiffré via DPAPI, lié au
/// compte utilisateur.
/// </summary>
internal static class MailSettingsStore
{
    /// <summary>
    /// One file per Windows user under roaming application data, so a copied file cannot be
    /// decrypted by another account.
    /// </summary>
    public static string FilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "QuadaNex", "messagerie.json");

    /// <summary>Paramètres et mot de passe déchiffré, ou <c>null</c>.</summary>
    public static (MailSettings? Settings, string? Password) Load()
    {
        try
        {
            if (!File.Exists(FilePath))
            {
                return (null, null);
            }

            var stored = JsonSerializer.Deserialize<StoredSettings>(File.ReadAllText(FilePath));
            // A file without a host counts as not configured rather than as a half-filled
            // configuration.
            if (stored is null || string.IsNullOrWhiteSpace(stored.Host))
            {
                return (null, null);
            }

            // Decryption needs the same entropy and the same user; a file from another account
            // throws CryptographicException, which is caught below and treated as having no
            // settings.
            var password = stored.ProtectedPassword is { Length: > 0 } encrypted
                ? Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encrypted), Entropy, DataProtectionScope.CurrentUser))
                : null;
            return (
                new MailSettings(stored.Host, stored.Port, stored.Security, stored.UserName, stored.SenderAddress, stored.SenderName),
                password);
        }
        catch (Exception error) when (error is IOException or JsonException or CryptographicException or FormatException)
        {
            // Any unreadable file is logged and ignored instead of blocking startup; the next save
            // replaces it.
            Log.Warning(error, "Paramètres de messagerie illisibles : {Path}", FilePath);
            return (null, null);
        }
    }

    /// <summary>Le mot de passe n'est chiffré et écrit que s'il est fourni ; sinon aucun n'est enregistré.</summary>
    public static void Save(MailSettings settings, string? password)
    {
        // Creates the application folder on first save; this is a no-op when it already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        // An empty password is stored as null, so saving without a password drops any previously
        // stored one.
        var encrypted = string.IsNullOrEmpty(password)
            ? null
            : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), Entropy, DataProtectionScope.CurrentUser));
        var stored = new StoredSettings(settings.Host, settings.Port, settings.Security, settings.UserName,
            settings.SenderAddress, settings.SenderName, encrypted);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(stored, Json));
    }

    /// <summary>
    /// Changing this value makes every password already saved impossible to decrypt.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("QuadaNex.Mail");

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    private sealed record StoredSettings(
        string Host, int Port, MailSecurity Security, string? UserName,
        string SenderAddress, string? SenderName, string? ProtectedPassword);
}
