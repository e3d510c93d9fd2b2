using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Serilog;

namespace QuadaNex.Client.Wpf.Services.Mail;

/// <summary>Un message sortant : destinataires, sujet, texte et fichiers joints.</summary>
public sealed record OutgoingMail(
    IReadOnlyList<string> To,
    IReadOnlyList<string> Cc,
    string Subject,
    string Body,
    IReadOnlyList<string> Attachments,
    bool CopyToSender);
