/*
 * Holds one payslip's monetary totals as an immutable positional record, identified by employee
 * number, exercise start, month, payment type and order; records compare by value across every
 * field.
 */
namespace QuadaNex.Infrastructure.Legacy;

/// <summary>
/// IsValidated is true when a caller omits it.
/// </summary>
public sealed record LegacyPayslip(
    string EmployeeNumber,
    DateTime ExerciceStart,
    int Month,
    int PaymentTypeId,
    int Order,
    double PaidDays,
    double BaseSalary,
    double Seniority,
    double Overtime,
    double Bonus,
    double Indemnity,
    double Gross,
    double TaxableGross,
    double TaxableNet,
    double ProfessionalExpenses,
    double IncomeTax,
    double Css,
    double SocialOrganization,
    double Advance,
    double Round,
    double Net,
    double TotalDeductions,
    double EmployerContribution,
    double CnssBase,
    double CnssCeilinged,
    double CnssEmployee,
    double AmoEmployee,
    bool IsValidated = true);
