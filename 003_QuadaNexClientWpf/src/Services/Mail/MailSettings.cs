namespace QuadaNex.Client.Wpf.Services.Mail;

/// <summary>Le serveur de messagerie sortante du dossier.</summary>
public sealed record MailSettings(
    string Host,
    int Port,
    MailSecurity Security,
    string UserName,
    string SenderAddress,
    string? SenderName);

/// <summary>Comment la connexion au serveur est chiffrée.</summary>
public enum MailSecurity
{
    /// <summary>Négociée : chiffrement démarré dès que le serveur le propose.</summary>
    Automatic,

    /// <summary>STARTTLS, imposé.</summary>
    StartTls,

    /// <summary>Chiffrement dès la connexion (SSL/TLS implicite, port 465 le plus souvent).</summary>
    SslOnConnect,

    /// <summary>Sans chiffrement : réseau local de confiance seulement.</summary>
    None,
}
