namespace QuadaNex.Application.Commands;

/// <summary>
/// Starts payslips for a period, optionally for the employees given in
/// <paramref name="EmployeeIds"/>.
/// </summary>
public sealed record CreatePayslipsCommand(
    Guid PeriodId,
    IReadOnlyList<Guid>? EmployeeIds = null,
    int Fortnight = 0,
    bool CopyPrevious = false);
