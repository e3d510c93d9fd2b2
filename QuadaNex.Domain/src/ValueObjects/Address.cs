using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// Adresse d'un salarié ou d'une société : stockée en JSON et comparée par valeur.
/// MunicipalityId renvoie à la commune (référentiel) reprise dans la déclaration 9421.
/// </summary>
public sealed record Address(
    Guid Id,
    string Label,
    string Line1,
    string? Line2,
    string City,
    string? ZipCode,
    string Country,
    AddressType Type,
    Guid? MunicipalityId);
