namespace QuadaNex.Client.Wpf.Services.Mail;

/// <summary>Le serveur de messagerie sortante du dossier.</summary>
public sealed record MailSettings(
    string Host,
    int Port,
    MailSecurity Security,
    string UserName,
    string SenderAddress,
    string? SenderName);
