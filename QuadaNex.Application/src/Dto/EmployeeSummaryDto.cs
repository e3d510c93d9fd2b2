using System;
using System.Collections.Generic;
using System.Linq;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

/// <summary>
/// Fiche salarié « à plat » : la donnée brute (<see cref="Employee"/>) aplatie en une
/// projection légère que l'UI peut afficher sans réinterpréter le domaine —
/// le contrat courant et le salaire de base en vigueur aujourd'hui y sont déjà résolus.
/// </summary>
public sealed record EmployeeSummaryDto(
    Guid Id,
    string Number,
    string FullName,
    string Department,
    string JobTitle,
    DateTime HireDate,
    DateTime? TerminationDate,
    EmployeeSituation Situation,
    ContractType? ContractType,
    decimal? CurrentSalary,
    IReadOnlyList<string>? Tags = null)
{
    /// <summary>Le salarié n'est pas sorti des effectifs.</summary>
    public bool IsActive => TerminationDate is null;

    /// <summary>
    /// A null Tags or an empty list both give an empty string, so the UI never has to test for
    /// null. Otherwise tags are joined in list order with a comma and a space, for example ["A",
    /// "B"] gives "A, B". Duplicate tags are kept as they are. This text is for display only, so it
    /// should not be split back into tags, because a tag that holds ", " would not survive the
    /// round trip.
    /// </summary>
    public string TagsText => Tags is { Count: > 0 } ? string.Join(", ", Tags) : string.Empty;

    /// <summary>Projette l'agrégat dans la fiche « à plat » valable à <paramref name="today"/>.</summary>
    public static EmployeeSummaryDto FromEntity(Employee e, DateTime today) => new(
        Id: e.Id,
        Number: e.Number,
        FullName: e.FullName,
        Department: e.Department,
        JobTitle: e.JobTitle,
        HireDate: e.HireDate,
        TerminationDate: e.TerminationDate,
        Situation: e.Situation,
        ContractType: (e.ContractOn(today) ?? e.Contracts.OrderByDescending(c => c.StartDate).FirstOrDefault())?.Type,
        CurrentSalary: (e.SalaryOn(today) ?? e.Salaries.OrderBy(s => s.EffectiveFrom).FirstOrDefault())?.BaseSalary,
        Tags: e.Tags.ToArray());
}
