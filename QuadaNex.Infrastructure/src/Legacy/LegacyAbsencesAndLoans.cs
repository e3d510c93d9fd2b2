using System;

namespace QuadaNex.Infrastructure.Legacy;

// ════════════════════════════════════════════════════════════════════════
// FLAT LEGACY MODELS
//
// These records mirror the VB.NET class structures but hold ONLY
// primitive types. No DateTime.MinValue sentinels, no nested objects,
// no auto-generated references. Nullable types where MS SQL had NULL.
// ════════════════════════════════════════════════════════════════════════

/// <summary>
/// Absence record. Mirrors VB.NET clsAbsence.
/// </summary>
public sealed record LegacyAbsence(
    string    EmployeeNumber,
    DateTime  StartDate,
    DateTime  EndDate,
    int?      ReasonId,
    int?      TypeId,
    string?   Note
);

/// <summary>
/// Leave opening balance. Mirrors one row of VB.NET clsLegalHolidayManipulation.lhmOpenings.
/// </summary>
public sealed record LegacyLeaveOpening(
    string   EmployeeNumber,
    DateTime ExerciceStart,
    double   Days
);

/// <summary>
/// Loan. Mirrors VB.NET clsLoan.
/// Both Date and StartDate are nullable.
/// </summary>
public sealed record LegacyLoan(
    string    EmployeeNumber,
    DateTime? Date,
    double    Amount,
    int       Months,
    double    Monthly,
    DateTime? StartDate,
    double    Rest,
    bool      IsRefunded,
    bool      IsAutomatic,
    int?      TypeId
);

/// <summary>
/// Home/building loan. Mirrors VB.NET clsHome.
/// </summary>
public sealed record LegacyHomeLoan(
    string    EmployeeNumber,
    int?      TypeId,
    double    Amount,
    double    Rate,
    DateTime? FirstInstalment,
    int       Instalments,
    double    Monthly
);
