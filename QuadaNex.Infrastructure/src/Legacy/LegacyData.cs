/*
 * Bundles one company's legacy data into a single record: the company, its employees and
 * municipalities, plus optional payslip, absence, loan, leave, earning and fund collections.
 */
namespace QuadaNex.Infrastructure.Legacy;

/// <summary>
/// Only the first three members are required; the rest default to null rather than an empty list,
/// so callers must handle null. Record equality compares these lists by reference, not by their
/// contents.
/// </summary>
public sealed record LegacyData(
    LegacyCompany Company,
    IReadOnlyList<LegacyEmployee> Employees,
    IReadOnlyList<LegacyMunicipality> Municipalities,
    IReadOnlyList<LegacyExercice>? Exercices = null,
    IReadOnlyList<LegacyPayslip>? Payslips = null,
    IReadOnlyList<LegacyAbsence>? Absences = null,
    IReadOnlyList<LegacyLoan>? Loans = null,
    IReadOnlyList<LegacyHomeLoan>? HomeLoans = null,
    IReadOnlyList<LegacyProfile>? Profiles = null,
    IReadOnlyList<LegacyEarning>? Earnings = null,
    IReadOnlyList<LegacyFund>? Funds = null,
    IReadOnlyList<LegacyLeaveOpening>? LeaveOpenings = null,
    IReadOnlyList<LegacyPayslipLine>? PayslipEarnings = null,
    IReadOnlyList<LegacyPayslipLine>? PayslipFunds = null);
