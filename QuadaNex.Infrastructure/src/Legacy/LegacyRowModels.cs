/*
 * Defines immutable positional records that carry legacy payroll rows: a profile with its
 * working-time settings, and earning and fund rows tied to a profile. Each record has only the
 * data fields given in its parameter list.
 */
using System.Collections.Generic;

namespace QuadaNex.Infrastructure.Legacy;

/// <summary>
/// Neutral read-only snapshot of a legacy payroll profile row.
/// </summary>
public sealed record LegacyProfile(
    string Name,
    bool IsDefault,
    double HoursPerDay,
    double DaysPerMonth,
    IReadOnlyList<double> WeekHours,
    bool SeniorityAuto,
    bool OvertimeAuto,
    int? RegularizationTypeId);

/// <summary>
/// Refers to its profile only through the ProfileName string, and nothing in the type checks it
/// against any LegacyProfile.Name.
/// </summary>
public sealed record LegacyEarning(
    string ProfileName,
    string Name,
    int? TypeId,
    double PercentOfBase,
    bool IsIncomeTaxable,
    bool IsCnssTaxable,
    bool IsSeniorityBase,
    bool IsProportion,
    bool IsCnssExcluded,
    bool IsBenefitInKind,
    double TaxableStart,
    string AccountingAccount,
    string EdiCode);

/// <summary>
/// Carries both rates and fixed amounts for the employee and employer sides, and nothing here
/// decides which of the two applies.
/// </summary>
public sealed record LegacyFund(
    string ProfileName,
    string Name,
    double EmployeeRate,
    double EmployerRate,
    double EmployeeAmount,
    double EmployerAmount,
    bool DeductibleFromTax,
    bool DeductedFromNet,
    bool IsRetirement,
    double Limit,
    string EmployeeAccount,
    string EmployerAccount,
    string ExpenseAccount);
