/*
 * Immutable record holding one employee's identity, contact, bank, job, contract, salary, family
 * and leave data as a single command input.
 */
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Record equality compares members by value, but list members compare by reference, so two
/// commands with equal list contents still differ. The last six parameters default to null and may
/// be omitted.
/// </summary>
public sealed record SaveEmployeeCommand(
    Guid? Id,
    string Number,
    string FirstName,
    string LastName,
    DateTime? BirthDate,
    Sex? Sex,
    string? Nationality,
    string? NationalId,
    string? CnssNumber,
    string? PprNumber,
    string? TaxId,
    string? ResidencePermit,
    Address? Address,
    string? Phone,
    string? Email,
    string? Department,
    string? JobTitle,
    BankAccount? BankAccount,
    DateTime HireDate,
    EmployeeSituation? Situation,
    IReadOnlyList<Contract> Contracts,
    IReadOnlyList<SalaryRevision> Salaries,
    IReadOnlyList<FamilySituation> Families,
    string? Etag = null,
    PaymentMethod? PaymentMethod = null,
    IReadOnlyList<OtherIdentifier>? OtherIdentifiers = null,
    CimrChange? Cimr = null,
    IReadOnlyList<string>? Tags = null,
    LeaveOpeningChange? LeaveOpening = null);
