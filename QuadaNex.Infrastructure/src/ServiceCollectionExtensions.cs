/*
 * Wires the infrastructure layer into dependency injection through one extension call. It chooses
 * the EF Core provider from configuration and binds each application port to its concrete
 * repository or service for each scope. One company-scope object is shared across two interfaces
 * for the whole process.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;
using QuadaNex.Infrastructure.Maintenance;
using QuadaNex.Infrastructure.Repositories;
using QuadaNex.Infrastructure.Security;

namespace QuadaNex.Infrastructure;

/// <summary>
/// Enregistrement DI des implémentations de persistance.
/// L'application retrouve ses ports (<c>ICompanyRepository</c>…) sans rien savoir d'EF Core.
/// La connexion vient de la chaîne de connexion <c>QuadaNex</c> : présente, la base SQL Server est utilisée ;
/// absente, une base en mémoire (<c>InMemoryDatabase</c>) la remplace.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddQuadaNexInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        // Reads the "ConnectionStrings:QuadaNex" entry; null, empty or whitespace-only values all
        // fall through to the in-memory provider.
        var connectionString = configuration.GetConnectionString("QuadaNex");
        // Context and options are both scoped, so each scope gets its own DbContext, shared by the
        // scoped repositories resolved in that scope.
        services.AddDbContext<QuadaNexDbContext>(options =>
        {
            // In-memory contexts using the same database name, "QuadaNex" unless the
            // "InMemoryDatabase" key overrides it, see the same data within the process.
            if (!string.IsNullOrWhiteSpace(connectionString))
                options.UseSqlServer(connectionString);
            else
                options.UseInMemoryDatabase(configuration["InMemoryDatabase"] ?? "QuadaNex");
        }, contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

        // These registrations are scoped because they depend on the scoped context, so singletons
        // must not capture them.
        services.AddScoped<ICompanyRepository, CompanyRepository>();
        services.AddScoped<IExerciceRepository, ExerciceRepository>();
        services.AddScoped<IPeriodRepository, PeriodRepository>();
        services.AddScoped<INumberingPolicyRepository, NumberingPolicyRepository>();
        services.AddScoped<ILegalParametersRepository, LegalParametersRepository>();
        services.AddScoped<IProfileRepository, ProfileRepository>();
        services.AddScoped<IEarningRepository, EarningRepository>();
        services.AddScoped<IFundRepository, FundRepository>();
        services.AddScoped<IEmployeeRepository, EmployeeRepository>();
        services.AddScoped<ILoanRepository, LoanRepository>();
        services.AddScoped<IHomeLoanRepository, HomeLoanRepository>();
        services.AddScoped<IAbsenceRepository, AbsenceRepository>();
        services.AddScoped<IPublicHolidayRepository, PublicHolidayRepository>();
        services.AddScoped<IIncomeTaxPaymentRepository, IncomeTaxPaymentRepository>();
        services.AddScoped<IExerciceBeneficiariesRepository, ExerciceBeneficiariesRepository>();
        services.AddScoped<IDatabaseMaintenance, SqlServerDatabaseMaintenance>();
        services.AddScoped<ICompanyArchive, CompanyArchive>();
        services.AddScoped<IReferenceItemRepository, ReferenceItemRepository>();
        services.AddScoped<IAccountingSettingsRepository, AccountingSettingsRepository>();
        services.AddScoped<IPayslipRepository, PayslipRepository>();
        services.AddScoped<IAuditRepository, AuditRepository>();

        // The concrete provider is registered once and both interfaces forward to it. A value set
        // through ICompanyScopeSelector is therefore read back through ICompanyScopeProvider;
        // separate interface registrations would create two unrelated instances.
        services.AddSingleton<DefaultCompanyScopeProvider>();
        services.AddSingleton<ICompanyScopeProvider>(sp => sp.GetRequiredService<DefaultCompanyScopeProvider>());
        services.AddSingleton<ICompanyScopeSelector>(sp => sp.GetRequiredService<DefaultCompanyScopeProvider>());
        services.AddSingleton<IPasswordHasher, PasswordHasher>();
        // A single session instance is shared by every scope, including each scoped
        // AccountService.
        services.AddSingleton<SecuritySession>();
        services.AddScoped<IAccountService, AccountService>();

        // Returning the collection lets callers chain further registrations.
        return services;
    }
}
