namespace QuadaNex.Domain.ValueObjects;

/// <summary>Montants du solde de tout compte a la fin du contrat.</summary>
public sealed record TerminationEntry(
    decimal Notice,
    decimal LeavePayout,
    decimal Severance,
    decimal Damages,
    decimal? ReferenceSalary = null);
