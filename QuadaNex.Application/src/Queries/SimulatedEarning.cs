namespace QuadaNex.Application.Queries;

/// <summary>Un gain d'un bulletin : une rubrique gain et le montant calculé pour cet employé.</summary>
public sealed record SimulatedEarning(Guid EarningId, decimal Amount);
