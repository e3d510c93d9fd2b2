/*
 * Edits outgoing SMTP settings, with an optional list of known providers to pre-fill them, a test
 * send and a save. The constructor loads the service's current settings, falling back to the
 * supplied default sender and to the first provider. Provider_Changed overwrites host, port and
 * security when a provider with a host is picked. Read validates the fields into a MailSettings,
 * which Test_Click and Save_Click both pass to the service with the typed password, or with null
 * when the password box is empty. The _applyingProvider flag keeps the constructor's own selection
 * from overwriting the loaded values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Mail;

namespace QuadaNex.Client.Wpf.Views.Mail;

/// <summary>Fenêtre des paramètres de messagerie sortante : choix du fournisseur, envoi de test,
/// enregistrement. Le mot de passe n'est jamais relu dans l'interface — on ne le saisit que pour le changer.</summary>
public partial class MailSettingsWindow : Window
{
    /// <summary>Fournisseurs courants avec leurs réglages d'envoi publics.</summary>
    private static readonly Provider[] Providers =
    {
        new("Autre serveur", null, 587, MailSecurity.StartTls,
            "Les paramètres SMTP sont donnés par votre hébergeur de messagerie."),
        new("Gmail / Google Workspace", "smtp.gmail.com", 587, MailSecurity.StartTls,
            "Avec la validation en deux étapes, utilisez un « mot de passe d'application » créé dans votre compte Google."),
        new("Outlook.com / Microsoft 365", "smtp.office365.com", 587, MailSecurity.StartTls,
            "L'envoi SMTP authentifié doit être autorisé sur la boîte (Microsoft 365 : administrateur)."),
        new("OVHcloud", "ssl0.ovh.net", 465, MailSecurity.SslOnConnect,
            "Identifiant = adresse e-mail complète.")
    };

    private readonly IMailService _mail;
    /// <summary>
    /// This flag is true only while the constructor selects a provider programmatically.
    /// </summary>
    private bool _applyingProvider;

    public MailSettingsWindow(IMailService mail, string? defaultSender, string? defaultSenderName)
    {
        InitializeComponent();
        _mail = mail;

        ProviderBox.ItemsSource = Providers;
        SecurityBox.ItemsSource = new[]
        {
            new OptionItem<MailSecurity>(MailSecurity.StartTls, "STARTTLS"),
            new OptionItem<MailSecurity>(MailSecurity.SslOnConnect, "SSL / TLS"),
            new OptionItem<MailSecurity>(MailSecurity.Auto, "Automatique"),
            new OptionItem<MailSecurity>(MailSecurity.None, "Aucune")
        };

        var current = mail.Settings;
        // If Provider_Changed runs for this programmatic selection, the raised flag limits it to
        // updating the hint, so the stored host, port and security are not replaced.
        _applyingProvider = true;
        // The provider is matched by host, ignoring case. For example, a stored host
        // "SMTP.GMAIL.COM" selects the Gmail entry, while an unknown host or missing settings
        // selects entry 0. Entries with a null host are skipped, so a null stored host matches
        // none of them.
        ProviderBox.SelectedItem = Providers.FirstOrDefault(p =>
            p.Host != null && string.Equals(p.Host, current?.Host, StringComparison.OrdinalIgnoreCase))
            ?? Providers[0];
        _applyingProvider = false;

        // With no stored settings and entry 0 selected, this chain ends in an empty string.
        HostBox.Text = current?.Host ?? (ProviderBox.SelectedItem as Provider)?.Host ?? string.Empty;
        PortBox.Text = (current?.Port ?? 587).ToString();
        SecurityBox.SelectedValue = current?.Security ?? MailSecurity.StartTls;
        // Without stored settings, the user name, sender and test recipient all start from the
        // same default sender address.
        UserBox.Text = current?.UserName ?? defaultSender ?? string.Empty;
        SenderBox.Text = current?.SenderAddress ?? defaultSender ?? string.Empty;
        SenderNameBox.Text = current?.SenderName ?? defaultSenderName ?? string.Empty;
        TestBox.Text = current?.SenderAddress ?? defaultSender ?? string.Empty;

        // The password box always starts empty; this hint only signals that a password is already
        // stored.
        PasswordHint.Visibility = mail.HasPassword ? Visibility.Visible : Visibility.Collapsed;
        ProviderHint.Text = (ProviderBox.SelectedItem as Provider)?.Hint;
    }

    /// <summary>Choisir un fournisseur renseigne le serveur, la sécurité et le port correspondants.</summary>
    private void Provider_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (ProviderBox.SelectedItem is not Provider provider)
        {
            return;
        }
        ProviderHint.Text = provider.Hint;
        // The hint is updated even during programmatic selection, but a provider without a host
        // never changes the server fields.
        if (_applyingProvider || provider.Host is null)
        {
            return;
        }
        HostBox.Text = provider.Host;
        PortBox.Text = provider.Port.ToString();
        SecurityBox.SelectedValue = provider.Security;
    }

    private async void Test_Click(object sender, RoutedEventArgs e)
    {
        // Read has already shown its own error message, so a null result just stops here.
        var settings = Read();
        if (settings is null)
        {
            return;
        }
        if (!MailService.IsValidAddress(TestBox.Text.Trim()))
        {
            ShowStatus("Saisissez l'adresse qui doit recevoir le message de test.", error: true);
            return;
        }

        TestButton.IsEnabled = false;
        ShowStatus("Envoi du message de test…", error: false);
        try
        {
            // The test uses the unsaved values on screen, not the settings currently stored by the
            // service.
            await _mail.TestAsync(settings, PasswordOrNull(), TestBox.Text.Trim());
            ShowStatus($"Message de test envoyé à {TestBox.Text.Trim()} : vérifiez sa réception.", error: false, success: true);
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "Test de messagerie échoué ({Host}:{Port})", settings.Host, settings.Port);
            ShowStatus("Échec : " + ex.GetBaseException().Message, error: true);
        }
        finally
        {
            TestButton.IsEnabled = true;
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        var settings = Read();
        if (settings is null)
        {
            return;
        }
        try
        {
            _mail.Save(settings, PasswordOrNull());
            // Setting DialogResult to true closes the window and reports success to the caller.
            DialogResult = true;
        }
        catch (Exception ex)
        {
            ShowStatus("Les paramètres n'ont pas pu être enregistrés : " + ex.GetBaseException().Message, error: true);
        }
    }

    /// <summary>Valide la saisie et construit les réglages. Signale l'erreur sinon.</summary>
    private MailSettings? Read()
    {
        var host = HostBox.Text.Trim();
        var sender = SenderBox.Text.Trim();
        if (host.Length == 0)
        {
            return Fail("Saisissez le serveur SMTP.");
        }
        // Inputs such as "abc", "0" or "70000" are all rejected here.
        if (!int.TryParse(PortBox.Text.Trim(), out var port) || port is < 1 or > 65535)
        {
            return Fail("Le port doit être un nombre entre 1 et 65535.");
        }
        if (!MailService.IsValidAddress(sender))
        {
            return Fail("Saisissez une adresse d'expédition valide.");
        }
        // When no security option is selected, STARTTLS is used.
        var security = SecurityBox.SelectedValue is MailSecurity value ? value : MailSecurity.StartTls;
        // Host and sender were trimmed above; a blank user name or sender name becomes null.
        return new MailSettings(host, port, security, NullIfEmpty(UserBox.Text), sender, NullIfEmpty(SenderNameBox.Text));
    }

    /// <summary>Mot de passe saisi, ou null s'il ne change pas.</summary>
    private string? PasswordOrNull() => PasswordBox.Password.Length == 0 ? null : PasswordBox.Password;

    /// <summary>
    /// For example, "  " becomes null and " Sales " becomes "Sales".
    /// </summary>
    private static string? NullIfEmpty(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    private void ShowStatus(string message, bool error, bool success = false)
    {
        StatusText.Text = message;
        // The error colour takes precedence when error and success are both true.
        StatusText.Foreground = new SolidColorBrush(error ? Color.FromRgb(220, 38, 38)
            : success ? Color.FromRgb(4, 120, 87) : Color.FromRgb(107, 114, 128));
        StatusText.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Fail returns null so that Read can report a problem and exit in a single return statement.
    /// </summary>
    private MailSettings? Fail(string message)
    {
        ShowStatus(message, error: true);
        return null;
    }

    /// <summary>Fournisseur de messagerie proposé au choix, avec ses réglages d'envoi publics.</summary>
    private sealed record Provider(string Name, string? Host, int Port, MailSecurity Security, string Hint);
}
