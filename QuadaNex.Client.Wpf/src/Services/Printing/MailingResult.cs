namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>Bilan d'un envoi du bulletin de paie par courriel.</summary>
/// <param name="Sent">Bulletins effectivement envoyés.</param>
/// <param name="WithoutAddress">Salariés sélectionnés sans courriel (écartés).</param>
/// <param name="Failed">Envois ayant échoué (salarié, raison).</param>
internal sealed record MailingResult(int Sent, IReadOnlyList<string> WithoutAddress, IReadOnlyList<string> Failed);
