using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaNex.Client.Wpf.Services.Mail;

/// <summary>
/// Ce qu'on demande à l'utilisateur avant l'envoi : une feuille à relire, corriger, et dont il décide des
/// pièces jointes.
/// </summary>
public sealed record MailDraft(
    string? To,
    string? Subject,
    string? Body,
    IReadOnlyList<string> Attachments)
{
    /// <summary>
    /// Appelé une fois l'envoi effectué : c'est ce qui trace ce qui a pu réellement partir, dans l'onglet qui
    /// l'a produit.
    /// </summary>
    public Func<IReadOnlyList<string>, Task>? OnSent { get; init; }
}
