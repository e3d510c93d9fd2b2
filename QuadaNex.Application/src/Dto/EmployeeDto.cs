using System;
using System.Collections.Generic;
using System.Linq;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Dto;

/// <summary>Read model d&apos;un salarié (DTO de sortie — MDM §4.4).</summary>
public sealed record EmployeeDto(
    Guid Id,
    Guid CompanyId,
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
    DateTime? TerminationDate,
    EmployeeSituation Situation,
    IReadOnlyList<Contract> Contracts,
    IReadOnlyList<SalaryRevision> Salaries,
    IReadOnlyList<FamilySituation> Families,
    string? Etag,
    PaymentMethod PaymentMethod = PaymentMethod.Transfer,
    IReadOnlyList<OtherIdentifier>? OtherIdentifiers = null,
    CimrAffiliation? Cimr = null,
    IReadOnlyList<string>? Tags = null,
    LeaveOpening? LeaveOpening = null)
{
    /// <summary>Nom complet &quot;NOM Prénom&quot; (zone du bulletin).</summary>
    public string FullName => $"{LastName} {FirstName}";

    /// <summary>Projection d&apos;une entité de domaine (contrats/salaires/familles triés par date de début).</summary>
    public static EmployeeDto FromEntity(Employee e) => new(
        e.Id, e.CompanyId, e.Number, e.FirstName, e.LastName, e.BirthDate, e.Sex, e.Nationality,
        e.NationalId, e.CnssNumber, e.PprNumber, e.TaxId, e.ResidencePermit, e.Address, e.Phone, e.Email,
        e.Department, e.JobTitle, e.BankAccount, e.HireDate, e.TerminationDate, e.Situation,
        [.. e.Contracts.OrderBy(c => c.StartDate)],
        [.. e.Salaries.OrderBy(s => s.EffectiveFrom)],
        [.. e.Families.OrderBy(f => f.EffectiveFrom)],
        e.Etag,
        e.PaymentMethod,
        [.. e.OtherIdentifiers.ToArray()],
        e.Cimr,
        [.. e.Tags.ToArray()],
        e.LeaveOpening);
}
