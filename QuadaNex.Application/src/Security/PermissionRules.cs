using QuadaNex.Application.Commands;
using QuadaNex.Application.Queries;

namespace QuadaNex.Application.Security;

/// <summary>
/// What each document requires: which module, which mode. <c>For</c> is a pattern
/// match on the type, never on a name — and its construction has to be total: a new
/// input forces somebody to decide what it needs. There is a fallback, and it fails
/// in favour of silence: an unknown input asks for the administrator. A handler that
/// never appears here costs a feature, which nobody reads as a bug.
/// </summary>
public static class PermissionRules
{
    /// <summary>
    /// Resolves an input to the module and right it needs by its runtime type; the first matching
    /// arm wins, so a type listed in two arms gets only the earlier pair. An input that matches no
    /// arm throws AccessDeniedException instead of returning a pair, and a null input also falls
    /// through to that throw. Adding a handler without adding its input here leaves it reachable
    /// only by an administrator, assuming administrators are checked before this is called. Delete,
    /// Validate and Modify are separate rights, so each arm grants exactly one of them.
    /// </summary>
    public static (SecurityModule Module, AccessRight Right) For(object input) => input switch
    {
        // Employees — listings, fiche and tags.
        GetEmployeesQuery or GetEmployeesPageQuery or GetEmployeeTagsQuery or GetEmployeeQuery
            or GetEmployeeAlertsQuery or GetEmployeeAlertsPageQuery or GetStaffOverviewQuery
            or GetHeadcountStatsQuery or SimulateSalaryQuery
            => (SecurityModule.Employees, AccessRight.Read),

        SaveEmployeeCommand or ImportEmployeesCommand or ImportLegacyLeaveOpeningsCommand
            or TerminateEmployeeCommand or RefreshWorkStoppagesCommand
            => (SecurityModule.Employees, AccessRight.Modify),

        DeleteEmployeeCommand
            => (SecurityModule.Employees, AccessRight.Delete),

        // Payroll — payslips, absences, loans.
        GetLeaveBalancesQuery or GetPayslipsQuery or GetPayslipDetailsQuery or GetPayslipsPageQuery
            or GetPayslipQuery or GetPayslipStatementQuery or GetPeriodsQuery or GetAbsencesQuery
            or GetLoansQuery or GetHomeLoansQuery or GetHomeLoanScheduleQuery
            => (SecurityModule.Payroll, AccessRight.Read),

        CreatePayslipsCommand or ImportPayslipVariablesCommand or SavePayslipCommand
            or CalculatePayslipCommand or CalculatePayslipsCommand or SaveAbsenceCommand
            or SaveLoanCommand or SaveHomeLoanCommand
            => (SecurityModule.Payroll, AccessRight.Modify),

        // Changing the status of a payslip or a period is Validate.
        ChangePayslipStatusCommand or ImportLegacyPayslipsCommand or ChangePeriodStatusCommand
            => (SecurityModule.Payroll, AccessRight.Validate),

        DeletePayslipCommand or DeleteAbsenceCommand or DeleteLoanCommand
            or DeleteHomeLoanCommand
            => (SecurityModule.Payroll, AccessRight.Delete),

        // Declarations — income tax, Damancom, CIMR, the journal.
        GetIncomeTaxDeclarationQuery or GetIncomeTaxPaymentsQuery or GetExerciceBeneficiariesQuery
            or GetDamancomBdsQuery or GetCimrDeclarationQuery or GetAccountingJournalQuery
            or GetPayrollDashboardQuery
            => (SecurityModule.Declarations, AccessRight.Read),

        SaveIncomeTaxPaymentCommand or SaveExerciceBeneficiariesCommand
            => (SecurityModule.Declarations, AccessRight.Modify),

        DeleteIncomeTaxPaymentCommand
            => (SecurityModule.Declarations, AccessRight.Delete),

        // Parameters — profiles, earnings, funds, legal parameters, holidays.
        GetProfilesQuery or GetEarningsQuery or GetFundsQuery or GetLegalParametersQuery
            or GetNumberingPoliciesQuery or GetExercicesQuery or GetPublicHolidaysQuery or GetReferenceItemsQuery
            or GetAccountingAccountsQuery
            => (SecurityModule.Parameters, AccessRight.Read),

        SaveProfileCommand or SaveEarningCommand or SaveFundCommand or SaveLegalParametersCommand
            or SavePublicHolidayCommand or InitializeHolidaysCommand or InitializeEarningsCommand
            or InitializeAccountingAccountsCommand or SaveReferenceItemCommand or ImportMunicipalitiesCommand
            or SaveAccountingAccountsCommand or CreateNumberingPolicyCommand or CreateExerciceCommand
            => (SecurityModule.Parameters, AccessRight.Modify),

        // Closing or reopening an exercice and validating the legal parameters are Validate.
        CloseExerciceCommand or ReopenExerciceCommand or ValidateLegalParametersCommand
            => (SecurityModule.Parameters, AccessRight.Validate),

        DeleteProfileCommand or DeleteEarningCommand or DeleteFundCommand or DeletePublicHolidayCommand
            or DeleteReferenceItemCommand
            => (SecurityModule.Parameters, AccessRight.Delete),

        // Anything else the server does is reserved to the administrator.
        _ => throw new AccessDeniedException("Cette opération est réservée à l'administrateur.")
    };
}
