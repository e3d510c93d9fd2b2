namespace QuadaNex.Client.Wpf.Services.Mail;

/// <summary>La sécurité de la connexion au serveur d'envoi.</summary>
public enum MailSecurity
{
    /// <summary>Connexion chiffrée par STARTTLS.</summary>
    StartTls = 0,
    /// <summary>Connexion chiffrée dès l'ouverture.</summary>
    SslOnConnect = 1,
    /// <summary>Choix automatique.</summary>
    Auto = 2,
    /// <summary>Aucun chiffrement.</summary>
    None = 3,
}
