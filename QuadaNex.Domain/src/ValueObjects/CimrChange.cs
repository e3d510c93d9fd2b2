namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// One event in the employee's CIMR history — the CIMR twin of <see cref="ContractChange"/>/<see cref="GroupAssignment"/>.
/// </summary>
/// <param name="Affiliation">The affiliation in force over the change's month (member number, category, rate, salary-band date).</param>
public sealed record CimrChange(CimrAffiliation Affiliation);
