using System;
using System.Collections.Generic;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Declarations;

/// <summary>
/// Employee aggregated over one IR year.
/// </summary>
public sealed record EmployeeYear(
    Employee Employee,
    ContractType Contract,
    MaritalStatus? MaritalStatus,
    int Dependants,
    decimal ProfessionalExpenseRate,
    decimal BaseSalary,
    decimal GrossSalary,
    decimal TaxableGross,
    decimal ProfessionalExpenses,
    decimal NetTaxable,
    decimal IncomeTax,
    decimal PaidDays,
    decimal Cnss,
    decimal Amo,
    decimal RetirementFunds,
    decimal OtherFunds,
    decimal HomeLoan,
    IReadOnlyDictionary<Guid, decimal> ExemptAmounts);
