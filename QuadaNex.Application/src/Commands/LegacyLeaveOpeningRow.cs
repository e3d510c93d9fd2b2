namespace QuadaNex.Application.Commands;

/// <summary>
/// One employee's brought-in leave balance, keyed on its register number:
/// the balance at a date, restated as rights.
/// </summary>
public sealed record LegacyLeaveOpeningRow(string EmployeeNumber, DateTime From, decimal Days);
