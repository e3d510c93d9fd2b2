namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// A change in an employee's base salary: from <see cref="EffectiveFrom"/> the agreed salary is
/// <see cref="BaseSalary"/>, until the next revision.
/// </summary>
/// <param name="Id">The revision's identifier.</param>
/// <param name="EffectiveFrom">Day from which this salary applies.</param>
/// <param name="BaseSalary">Gross monthly salary.</param>
/// <param name="Reason">Why the salary changed.</param>
public sealed record SalaryRevision(
    Guid Id,
    DateTime EffectiveFrom,
    decimal BaseSalary,
    string? Reason);
