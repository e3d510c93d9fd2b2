namespace QuadaNex.Infrastructure.Legacy;

/// <summary>Une commune de l'ancienne base, avec le nom de sa ville.</summary>
public sealed record LegacyMunicipality(Guid Id, string? Name, string? Code, string? CityName);
