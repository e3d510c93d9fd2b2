using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>
/// One employee to import, as it comes out of the CSV file.
/// </summary>
public sealed record EmployeeImportRow(
    string RegistrationNumber,
    string Lastname,
    string Firstname,
    DateTime? StartDate = null,
    string? TaxId = null,
    string? SocialSecurityNumber = null,
    int? NumberOfParts = null,
    int? NumberOfHoursPerWeek = null,
    decimal? BaseHourlyRate = null,
    decimal? MinimumWage = null,
    ContractType? ContractType = null,
    string? TaxRateCode = null,
    string? BankAccountNumber = null,
    bool HasRetirement = false,
    DateTime? BirthDate = null,
    Sex Sex = Sex.Undeclared,
    string? Email = null);

/// <summary>
/// Imports employees in bulk from a CSV file: one row per employee.
/// </summary>
public sealed record ImportEmployeesCommand(IReadOnlyList<EmployeeImportRow> Rows);
