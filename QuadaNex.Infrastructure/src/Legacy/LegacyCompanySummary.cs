namespace QuadaNex.Infrastructure.Legacy;

/// <summary>Une société de l'ancienne base, pour le choix de l'import.</summary>
public sealed record LegacyCompanySummary(Guid Id, string Name);
