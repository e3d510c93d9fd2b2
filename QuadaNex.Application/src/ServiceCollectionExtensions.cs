/*
 * Registers every application command and query handler against the generic IHandler<TRequest,
 * TResult> contract, then rewrites each such registration so that resolving it returns a chain of
 * decorators around the real handler. The first block only records which concrete class serves
 * which request and result pair. The loop afterward finds every IHandler<,> descriptor in the
 * collection, removes it and adds a scoped factory in its place. The factory builds the handler
 * itself, wraps it in AuditDecorator, then AuthorizationDecorator, then HandlerLoggingDecorator,
 * and returns the logging layer, so callers only ever receive the outermost wrapper. Handlers
 * registered in the collection before this method runs are wrapped the same way.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Diagnostics;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Application.Security;

namespace QuadaNex.Application;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Only descriptors already in the collection when the scan at the end runs get decorated, so
    /// any IHandler&lt;,&gt; registered after this call stays unwrapped.
    /// </summary>
    public static IServiceCollection AddApplicationServices(this IServiceCollection services)
    {
        // These type-to-type registrations do not last: each one is removed and replaced below.
        // The scoped lifetime given here is not read back, and the concrete handler class is never
        // registered as a service of its own.
        services.AddScoped<IHandler<CreateCompanyCommand, CompanyDto>, CreateCompanyCommandHandler>();
        services.AddScoped<IHandler<UpdateCompanyCommand, CompanyDto>, UpdateCompanyCommandHandler>();
        services.AddScoped<IHandler<GetCompaniesQuery, IReadOnlyList<CompanyDto>>, GetCompaniesQueryHandler>();
        services.AddScoped<IHandler<CreateExerciceCommand, ExerciceChangeDto>, CreateExerciceCommandHandler>();
        services.AddScoped<IHandler<CloseExerciceCommand, ExerciceChangeDto>, CloseExerciceCommandHandler>();
        services.AddScoped<IHandler<DeleteCompanyCommand, CompanyDeletionDto>, DeleteCompanyCommandHandler>();
        services.AddScoped<IHandler<ReopenExerciceCommand, ExerciceChangeDto>, ReopenExerciceCommandHandler>();
        services.AddScoped<IHandler<GetExercicesQuery, IReadOnlyList<ExerciceDto>>, GetExercicesQueryHandler>();
        services.AddScoped<IHandler<GetPeriodsQuery, IReadOnlyList<PeriodDto>>, GetPeriodsQueryHandler>();
        services.AddScoped<IHandler<ChangePeriodStatusCommand, PeriodDto>, ChangePeriodStatusCommandHandler>();
        services.AddScoped<IHandler<CreateNumberingPolicyCommand, NumberingPolicyDto>, CreateNumberingPolicyCommandHandler>();
        services.AddScoped<IHandler<GetNumberingPoliciesQuery, IReadOnlyList<NumberingPolicyDto>>, GetNumberingPoliciesQueryHandler>();
        services.AddScoped<IHandler<GetLegalParametersQuery, IReadOnlyList<LegalParametersDto>>, GetLegalParametersQueryHandler>();
        services.AddScoped<IHandler<ImportLegacyPayslipsCommand, ImportLegacyPayslipsResultDto>, ImportLegacyPayslipsCommandHandler>();
        services.AddScoped<IHandler<ImportLegacyLeaveOpeningsCommand, ImportLegacyLeaveOpeningsResultDto>, ImportLegacyLeaveOpeningsCommandHandler>();
        services.AddScoped<IHandler<GetIncomeTaxPaymentsQuery, IReadOnlyList<IncomeTaxPaymentDto>>, GetIncomeTaxPaymentsQueryHandler>();
        services.AddScoped<IHandler<SaveIncomeTaxPaymentCommand, IncomeTaxPaymentDto>, SaveIncomeTaxPaymentCommandHandler>();
        // The result type is part of the service key, so a caller must ask for exactly
        // IHandler<DeleteIncomeTaxPaymentCommand, bool> to reach this handler; asking with a
        // different result type finds nothing.
        services.AddScoped<IHandler<DeleteIncomeTaxPaymentCommand, bool>, DeleteIncomeTaxPaymentCommandHandler>();
        services.AddScoped<IHandler<BackupDatabaseCommand, DatabaseBackupDto>, BackupDatabaseCommandHandler>();
        services.AddScoped<IHandler<RestoreDatabaseCommand, DatabaseRestoreDto>, RestoreDatabaseCommandHandler>();
        services.AddScoped<IHandler<BackupCompanyCommand, CompanyBackupDto>, BackupCompanyCommandHandler>();
        services.AddScoped<IHandler<PreviewCompanyRestoreQuery, CompanyRestorePreviewDto>, PreviewCompanyRestoreQueryHandler>();
        services.AddScoped<IHandler<RestoreCompanyCommand, CompanyRestoreDto>, RestoreCompanyCommandHandler>();
        services.AddScoped<IHandler<GetExerciceBeneficiariesQuery, ExerciceBeneficiariesDto>, GetExerciceBeneficiariesQueryHandler>();
        services.AddScoped<IHandler<SaveExerciceBeneficiariesCommand, ExerciceBeneficiariesDto>, SaveExerciceBeneficiariesCommandHandler>();
        services.AddScoped<IHandler<GetPayslipsPageQuery, PayslipPageDto>, GetPayslipsPageQueryHandler>();
        services.AddScoped<IHandler<GetEmployeesPageQuery, PagedResult<EmployeeSummaryDto>>, GetEmployeesPageQueryHandler>();
        services.AddScoped<IHandler<GetEmployeeTagsQuery, IReadOnlyList<string>>, GetEmployeeTagsQueryHandler>();
        services.AddScoped<IHandler<GetCimrDeclarationQuery, CimrDeclarationDto>, GetCimrDeclarationQueryHandler>();
        services.AddScoped<IHandler<GetEmployeeAlertsPageQuery, EmployeeAlertPageDto>, GetEmployeeAlertsPageQueryHandler>();
        services.AddScoped<IHandler<GetEmployeeAlertsQuery, IReadOnlyList<EmployeeAlertDto>>, GetEmployeeAlertsQueryHandler>();
        services.AddScoped<IHandler<ValidateLegalParametersCommand, LegalParametersDto>, ValidateLegalParametersCommandHandler>();
        services.AddScoped<IHandler<SaveLegalParametersCommand, LegalParametersDto>, SaveLegalParametersCommandHandler>();
        services.AddScoped<IHandler<GetProfilesQuery, IReadOnlyList<ProfileDto>>, GetProfilesQueryHandler>();
        services.AddScoped<IHandler<SaveProfileCommand, ProfileDto>, SaveProfileCommandHandler>();
        services.AddScoped<IHandler<DeleteProfileCommand, bool>, DeleteProfileCommandHandler>();
        services.AddScoped<IHandler<GetEarningsQuery, IReadOnlyList<EarningDto>>, GetEarningsQueryHandler>();
        services.AddScoped<IHandler<SaveEarningCommand, EarningDto>, SaveEarningCommandHandler>();
        services.AddScoped<IHandler<DeleteEarningCommand, bool>, DeleteEarningCommandHandler>();
        services.AddScoped<IHandler<GetFundsQuery, IReadOnlyList<FundDto>>, GetFundsQueryHandler>();
        services.AddScoped<IHandler<SaveFundCommand, FundDto>, SaveFundCommandHandler>();
        services.AddScoped<IHandler<DeleteFundCommand, bool>, DeleteFundCommandHandler>();
        services.AddScoped<IHandler<GetEmployeesQuery, IReadOnlyList<EmployeeSummaryDto>>, GetEmployeesQueryHandler>();
        services.AddScoped<IHandler<GetEmployeeQuery, EmployeeDto>, GetEmployeeQueryHandler>();
        services.AddScoped<IHandler<SaveEmployeeCommand, EmployeeDto>, SaveEmployeeCommandHandler>();
        services.AddScoped<IHandler<TerminateEmployeeCommand, EmployeeDto>, TerminateEmployeeCommandHandler>();
        services.AddScoped<IHandler<RefreshWorkStoppagesCommand, int>, RefreshWorkStoppagesCommandHandler>();
        services.AddScoped<IHandler<GetStaffOverviewQuery, StaffOverviewDto>, GetStaffOverviewQueryHandler>();
        services.AddScoped<IHandler<DeleteEmployeeCommand, bool>, DeleteEmployeeCommandHandler>();
        services.AddScoped<IHandler<GetAbsencesQuery, IReadOnlyList<AbsenceDto>>, GetAbsencesQueryHandler>();
        services.AddScoped<IHandler<SaveAbsenceCommand, AbsenceDto>, SaveAbsenceCommandHandler>();
        services.AddScoped<IHandler<DeleteAbsenceCommand, bool>, DeleteAbsenceCommandHandler>();
        services.AddScoped<IHandler<GetPublicHolidaysQuery, IReadOnlyList<PublicHolidayDto>>, GetPublicHolidaysQueryHandler>();
        services.AddScoped<IHandler<SavePublicHolidayCommand, PublicHolidayDto>, SavePublicHolidayCommandHandler>();
        services.AddScoped<IHandler<DeletePublicHolidayCommand, bool>, DeletePublicHolidayCommandHandler>();
        // The Initialize commands return an int rather than a DTO, and each pair is still a
        // distinct service key because the request types differ.
        services.AddScoped<IHandler<InitializeHolidaysCommand, int>, InitializeHolidaysCommandHandler>();
        services.AddScoped<IHandler<InitializeEarningsCommand, int>, InitializeEarningsCommandHandler>();
        services.AddScoped<IHandler<InitializeAccountingAccountsCommand, int>, InitializeAccountingAccountsCommandHandler>();
        services.AddScoped<IHandler<GetReferenceItemsQuery, IReadOnlyList<ReferenceItemDto>>, GetReferenceItemsQueryHandler>();
        services.AddScoped<IHandler<SimulateSalaryQuery, SalarySimulationDto>, SimulateSalaryQueryHandler>();
        services.AddScoped<IHandler<GetIncomeTaxDeclarationQuery, IncomeTaxDeclarationDto>, GetIncomeTaxDeclarationQueryHandler>();
        services.AddScoped<IHandler<GetDamancomBdsQuery, DamancomBdsDto>, GetDamancomBdsQueryHandler>();
        services.AddScoped<IHandler<ImportEmployeesCommand, ImportEmployeesResultDto>, ImportEmployeesCommandHandler>();
        services.AddScoped<IHandler<GetAccountingAccountsQuery, IReadOnlyList<AccountingAccountDto>>, GetAccountingAccountsQueryHandler>();
        services.AddScoped<IHandler<SaveAccountingAccountsCommand, IReadOnlyList<AccountingAccountDto>>, SaveAccountingAccountsCommandHandler>();
        services.AddScoped<IHandler<GetAccountingJournalQuery, AccountingJournalDto>, GetAccountingJournalQueryHandler>();
        services.AddScoped<IHandler<GetPayrollDashboardQuery, PayrollDashboardDto>, GetPayrollDashboardQueryHandler>();
        services.AddScoped<IHandler<GetHeadcountStatsQuery, HeadcountStatsDto>, GetHeadcountStatsQueryHandler>();
        services.AddScoped<IHandler<GetLeaveBalancesQuery, IReadOnlyList<LeaveBalanceDto>>, GetLeaveBalancesQueryHandler>();
        services.AddScoped<IHandler<ImportPayslipVariablesCommand, ImportPayslipVariablesResultDto>, ImportPayslipVariablesCommandHandler>();
        services.AddScoped<IHandler<SaveReferenceItemCommand, ReferenceItemDto>, SaveReferenceItemCommandHandler>();
        services.AddScoped<IHandler<ImportMunicipalitiesCommand, ImportMunicipalitiesResultDto>, ImportMunicipalitiesCommandHandler>();
        services.AddScoped<IHandler<DeleteReferenceItemCommand, bool>, DeleteReferenceItemCommandHandler>();
        services.AddScoped<IHandler<GetHomeLoansQuery, IReadOnlyList<HomeLoanDto>>, GetHomeLoansQueryHandler>();
        services.AddScoped<IHandler<GetHomeLoanScheduleQuery, IReadOnlyList<HomeLoanInstalmentDto>>, GetHomeLoanScheduleQueryHandler>();
        services.AddScoped<IHandler<SaveHomeLoanCommand, HomeLoanDto>, SaveHomeLoanCommandHandler>();
        services.AddScoped<IHandler<DeleteHomeLoanCommand, bool>, DeleteHomeLoanCommandHandler>();
        services.AddScoped<IHandler<GetLoansQuery, IReadOnlyList<LoanDto>>, GetLoansQueryHandler>();
        services.AddScoped<IHandler<SaveLoanCommand, LoanDto>, SaveLoanCommandHandler>();
        services.AddScoped<IHandler<DeleteLoanCommand, bool>, DeleteLoanCommandHandler>();
        services.AddScoped<IHandler<GetPayslipsQuery, IReadOnlyList<PayslipSummaryDto>>, GetPayslipsQueryHandler>();
        services.AddScoped<IHandler<GetPayslipDetailsQuery, IReadOnlyList<PayslipDto>>, GetPayslipDetailsQueryHandler>();
        services.AddScoped<IHandler<GetPayslipQuery, PayslipDto>, GetPayslipQueryHandler>();
        // The nullable annotation on PayslipStatementDto? is a reference-type annotation and does
        // not change the runtime generic type, so this key is the same as
        // IHandler<GetPayslipStatementQuery, PayslipStatementDto>.
        services.AddScoped<IHandler<GetPayslipStatementQuery, PayslipStatementDto?>, GetPayslipStatementQueryHandler>();
        services.AddScoped<IHandler<CreatePayslipsCommand, CreatePayslipsResultDto>, CreatePayslipsCommandHandler>();
        services.AddScoped<IHandler<SavePayslipCommand, PayslipDto>, SavePayslipCommandHandler>();
        services.AddScoped<IHandler<CalculatePayslipCommand, PayslipDto>, CalculatePayslipCommandHandler>();
        services.AddScoped<IHandler<CalculatePayslipsCommand, CalculatePayslipsResultDto>, CalculatePayslipsCommandHandler>();
        services.AddScoped<IHandler<ChangePayslipStatusCommand, PayslipDto>, ChangePayslipStatusCommandHandler>();
        services.AddScoped<IHandler<DeletePayslipCommand, bool>, DeletePayslipCommandHandler>();
        services.AddScoped<IHandler<GetAuditLogQuery, IReadOnlyList<AuditEntryDto>>, GetAuditLogQueryHandler>();

        // The filter matches any closed IHandler<,> descriptor, not only those added above.
        // ToArray takes a snapshot so the loop can remove and add descriptors without enumerating
        // the collection it is changing, which would throw during iteration.
        var handlerRegistrations = services
            .Where(static d => d.ServiceType.IsGenericType && d.ServiceType.GetGenericTypeDefinition() == typeof(IHandler<,>))
            .ToArray();

        foreach (var registration in handlerRegistrations)
        {
            // A descriptor registered by factory or instance has no ImplementationType and stops
            // the whole call here. This includes the wrapped factories this method produces, so
            // running it twice on the same collection throws on the first pass's descriptors.
            var implementation = registration.ImplementationType
                ?? throw new InvalidOperationException("A handler implementation type is required.");
            // Removes that exact descriptor. Without this step, the undecorated registration would
            // still be present, and enumerating all IHandler<,> services would return both
            // versions.
            services.Remove(registration);
            // The replacement is always scoped, whatever lifetime the removed descriptor had. It
            // is appended at the end, and the factory runs at most once per scope for this service
            // type.
            services.AddScoped(registration.ServiceType, provider =>
            {
                // The handler is constructed directly with its constructor dependencies taken from
                // the provider, because its own type is not a registered service.
                var inner = ActivatorUtilities.CreateInstance(provider, implementation);
                // For IHandler<CreateCompanyCommand, CompanyDto> this yields
                // [CreateCompanyCommand, CompanyDto], so the line below builds
                // AuditDecorator<CreateCompanyCommand, CompanyDto>.
                var typeArguments = registration.ServiceType.GenericTypeArguments;
                // The extra argument, inner, fills the decorator constructor parameter whose type
                // accepts it, and the remaining parameters come from the provider. The audit layer
                // sits closest to the real handler.
                var audited = ActivatorUtilities.CreateInstance(provider, typeof(AuditDecorator<,>).MakeGenericType(typeArguments), inner);
                // Authorization wraps the audit layer, so a call reaches the authorization
                // decorator before the audit one.
                var authorized = ActivatorUtilities.CreateInstance(provider, typeof(AuthorizationDecorator<,>).MakeGenericType(typeArguments), audited);
                var loggingHandlerType = typeof(HandlerLoggingDecorator<,>).MakeGenericType(typeArguments);
                // When no logging is registered, the null factory supplies a logger that discards
                // output, so the chain can still be built.
                var loggerFactory = provider.GetService<Microsoft.Extensions.Logging.ILoggerFactory>() ?? NullLoggerFactory.Instance;
                // Every handler's logging layer shares the single category QuadaNex.Handlers
                // instead of one category per handler type. This outermost object is what the
                // container hands to callers.
                return ActivatorUtilities.CreateInstance(provider, loggingHandlerType, authorized, loggerFactory.CreateLogger("QuadaNex.Handlers"));
            });
        }

        // The same collection instance is returned, now holding the decorated factory in place of
        // every handler registration found by the scan.
        return services;
    }
}
