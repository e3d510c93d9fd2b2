/*
 * Sends plain-text mail with optional attachments through an SMTP server, using MailKit. The
 * constructor loads the settings and password from MailSettingsStore and keeps them in memory;
 * Save updates both the store and memory. SendAsync needs settings to be present and hands off to
 * the static SendAsync, which builds the message, connects, authenticates, sends and disconnects.
 * TestAsync takes the same path with settings the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Serilog;

namespace QuadaNex.Client.Wpf.Services.Mail;

/// <summary>
/// L'envoi du courrier, par le serveur de messagerie sortante paramétré pour le dossier.
/// </summary>
internal sealed class MailService : IMailService
{
    /// <summary>
    /// Set as SmtpClient.Timeout, so each network operation gives up after 60 seconds.
    /// </summary>
    private const int TimeoutMilliseconds = 60_000;

    /// <summary>Le mot de passe, gardé en mémoire le temps de la session : jamais rendu, jamais journalisé.</summary>
    private string? _password;

    public MailService()
    {
        var (settings, password) = MailSettingsStore.Load();
        Settings = settings;
        _password = password;
    }

    public MailSettings? Settings { get; private set; }

    public bool HasPassword => !string.IsNullOrEmpty(_password);

    public void Save(MailSettings settings, string? password)
    {
        // null : le mot de passe n'a pas été retapé ; chaîne vide : il n'y en a pas ; sinon, il remplace.
        if (password is not null) _password = password.Length == 0 ? null : password;
        // The store gets the resolved _password, so a null argument saves the password already
        // held again.
        MailSettingsStore.Save(settings, _password);
        Settings = settings;
    }

    public Task SendAsync(OutgoingMail mail, CancellationToken cancellationToken = default)
    {
        if (Settings is not { } settings)
            throw new InvalidOperationException(
                "La messagerie n'est pas paramétrée (Dossier › Paramètres › Messagerie).");
        return SendAsync(settings, _password, mail, cancellationToken);
    }

    /// <summary>
    /// A null password falls back to the one held, so edited settings can be tested without typing
    /// the password again.
    /// </summary>
    public Task TestAsync(MailSettings settings, string? password, string to, CancellationToken cancellationToken = default) =>
        SendAsync(settings, password ?? _password, new OutgoingMail([to], [], "QuadaNex : message de test",
            "Ce message confirme que la messagerie de QuadaNex est correctement paramétrée.", [], false), cancellationToken);

    /// <summary>Les destinataires d'un champ : une ligne, séparée par des virgules ou des points-virgules.</summary>
    public static IReadOnlyList<string> SplitAddresses(string? text) =>
        [.. (text ?? string.Empty).Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)];

    /// <summary>
    /// A successful TryParse is not enough here: the parsed address must also contain '@'.
    /// </summary>
    public static bool IsValidAddress(string? address) =>
        MailboxAddress.TryParse(address, out var parsed) && parsed.Address.Contains('@');

    private static async Task SendAsync(
        MailSettings settings, string? password, OutgoingMail mail, CancellationToken cancellationToken)
    {
        var message = new MimeMessage { Subject = mail.Subject };
        var sender = new MailboxAddress(settings.SenderName ?? string.Empty, settings.SenderAddress);
        message.From.Add(sender);
        // Address throws FormatException on the first recipient it cannot parse, so the send stops
        // before any attachment is read or any connection is opened.
        message.To.AddRange(mail.To.Select(Address));
        message.Cc.AddRange(mail.Cc.Select(Address));
        // The sender goes in Bcc, so this copy does not show among the visible recipients.
        if (mail.CopyToSender) message.Bcc.Add(sender);

        var body = new BodyBuilder { TextBody = mail.Body };
        // Each attachment is read from disk before connecting, so a missing file fails the send
        // before anything reaches the server.
        foreach (var path in mail.Attachments)
            await body.Attachments.AddAsync(path, cancellationToken);
        message.Body = body.ToMessageBody();

        using var client = new SmtpClient { Timeout = TimeoutMilliseconds };
        // Any other enum value falls back to Auto, which lets MailKit choose from the port.
        var security = settings.Security switch
        {
            MailSecurity.StartTls => SecureSocketOptions.StartTls,
            MailSecurity.SslOnConnect => SecureSocketOptions.SslOnConnect,
            MailSecurity.None => SecureSocketOptions.None,
            _ => SecureSocketOptions.Auto,
        };
        await client.ConnectAsync(settings.Host, settings.Port, security, cancellationToken);
        // A blank user name skips authentication. A null password is sent as an empty string.
        if (!string.IsNullOrWhiteSpace(settings.UserName))
            await client.AuthenticateAsync(settings.UserName, password ?? string.Empty, cancellationToken);
        await client.SendAsync(message, cancellationToken);
        // The log line below runs only after the send succeeds, and it holds recipients, subject
        // and attachment count only.
        await client.DisconnectAsync(quit: true, cancellationToken);
        Log.Information("E-mail envoyé à {Recipients} : {Subject} ({Attachments} pièce(s) jointe(s))",
            string.Join(", ", mail.To.Concat(mail.Cc)), mail.Subject, mail.Attachments.Count);
    }

    private static MailboxAddress Address(string address) =>
        MailboxAddress.TryParse(address.Trim(), out var parsed)
            ? parsed
            : throw new FormatException($"L'adresse « {address.Trim()} » n'est pas valide.");
}
