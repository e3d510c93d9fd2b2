using Microsoft.Win32;

namespace QuadaNex.Client.Wpf.Services;

/// <summary>
/// Préférences de confort stockées par utilisateur Windows dans le Registre utilisateur.
/// </summary>
public static class ClientPreferences
{
    /// <summary>
    /// Shares its registry key with ConnectionSettings, so value names in both classes must stay
    /// distinct.
    /// </summary>
    private const string KeyPath = @"Software\QuadaNex\Client";
    private const string LastUserNameValue = "LastUserName";
    private const string LastCompanyIdValue = "LastCompanyId";

    /// <summary>Dernier identifiant proposé à la connexion.</summary>
    public static string? LastUserName
    {
        get => Read(LastUserNameValue);
        set => Write(LastUserNameValue, value);
    }

    /// <summary>Dernière société de travail mémorisée pour cet identifiant.</summary>
    public static Guid? LastCompanyId
    {
        // A missing or malformed stored value reads back as null instead of failing.
        get => Guid.TryParse(Read(LastCompanyIdValue), out Guid id) ? id : null;
        set => Write(LastCompanyIdValue, value?.ToString());
    }

    private static string? Read(string name)
    {
        try
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(KeyPath);
            return key?.GetValue(name) as string;
        }
        catch (Exception exception) when (exception is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            // La préférence est une aide de confort : son absence ne doit jamais empêcher la connexion.
            return null;
        }
    }

    private static void Write(string name, string? value)
    {
        try
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath);
            // Writing null or blank removes the value, so a cleared preference reads back as null
            // rather than as an empty string.
            if (string.IsNullOrWhiteSpace(value))
            {
                key.DeleteValue(name, throwOnMissingValue: false);
                return;
            }

            // Values are always stored as plain strings, matching the as-string cast on read;
            // another kind would read back as null.
            key.SetValue(name, value, RegistryValueKind.String);
        }
        catch (Exception exception) when (exception is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            // Ne pas bloquer la connexion même si le Registre est en lecture seule.
        }
    }
}
