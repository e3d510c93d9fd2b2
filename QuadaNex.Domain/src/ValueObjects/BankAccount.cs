namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// Compte bancaire d'un salarié (ou vue simple d'un compte de société) : stocké en JSON et comparé par valeur.
/// </summary>
public sealed record BankAccount(
    string BankName,
    string? Agency,
    string AccountNumber,
    string? Iban,
    string? Swift,
    string? Domiciliation);
