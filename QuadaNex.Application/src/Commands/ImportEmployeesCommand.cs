using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Imports employees in bulk from a CSV file: one row per employee.
/// </summary>
public sealed record ImportEmployeesCommand(IReadOnlyList<EmployeeImportRow> Rows);
