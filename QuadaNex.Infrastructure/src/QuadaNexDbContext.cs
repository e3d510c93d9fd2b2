/*
 * Sets up the Entity Framework Core context for this data model. It exposes one set per entity
 * type, applies the per-entity configuration classes, and configures the user access and session
 * keys inline. It then installs query filters that limit reads to the company given by an optional
 * scope provider. When no provider is injected, those filters let every row through. This lets the
 * same context serve company-scoped callers and unscoped ones such as the design-time factory.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure;

/// <summary>
/// Whether tenant filtering is active depends on whether a scope provider is present, not on the
/// value it holds.
/// </summary>
public sealed class QuadaNexDbContext(DbContextOptions<QuadaNexDbContext> options, ICompanyScopeProvider? companyScope = null) : DbContext(options)
{
    private readonly ICompanyScopeProvider? _companyScope = companyScope;

    /// <summary>
    /// This is true only when a provider was injected. Each filter starts with its negation, so a
    /// context built without a provider sees rows of all companies.
    /// </summary>
    private bool HasCompanyScope => _companyScope is not null;
    /// <summary>
    /// The filters read this when a query runs, not when the model is built. EF Core treats context
    /// members inside a filter as parameters, so each context instance uses its own provider's
    /// current company. When there is no provider, this fallback is never compared, because
    /// HasCompanyScope short-circuits first.
    /// </summary>
    private Guid ActiveCompanyId => _companyScope?.CurrentCompanyId ?? Guid.Empty;

    /// <summary>
    /// Each set property calls Set&lt;T&gt;() on access and holds no state of its own.
    /// </summary>
    public DbSet<CompanyEntity> Companies => Set<CompanyEntity>();
    public DbSet<AddressEntity> Addresses => Set<AddressEntity>();
    public DbSet<ExerciceEntity> Exercices => Set<ExerciceEntity>();
    public DbSet<PeriodEntity> Periods => Set<PeriodEntity>();
    public DbSet<NumberingPolicyEntity> NumberingPolicies => Set<NumberingPolicyEntity>();
    public DbSet<LegalParametersEntity> LegalParameters => Set<LegalParametersEntity>();
    public DbSet<ProfileEntity> Profiles => Set<ProfileEntity>();
    public DbSet<EarningEntity> Earnings => Set<EarningEntity>();
    public DbSet<FundEntity> Funds => Set<FundEntity>();
    public DbSet<EmployeeEntity> Employees => Set<EmployeeEntity>();
    public DbSet<ContractEntity> Contracts => Set<ContractEntity>();
    public DbSet<SalaryRevisionEntity> SalaryRevisions => Set<SalaryRevisionEntity>();
    public DbSet<FamilySituationEntity> FamilySituations => Set<FamilySituationEntity>();
    public DbSet<AbsenceEntity> Absences => Set<AbsenceEntity>();
    public DbSet<PublicHolidayEntity> PublicHolidays => Set<PublicHolidayEntity>();
    public DbSet<IncomeTaxPaymentEntity> IncomeTaxPayments => Set<IncomeTaxPaymentEntity>();
    public DbSet<ExerciceBeneficiariesEntity> ExerciceBeneficiaries => Set<ExerciceBeneficiariesEntity>();
    public DbSet<ReferenceItemEntity> ReferenceItems => Set<ReferenceItemEntity>();
    public DbSet<AccountingSettingsEntity> AccountingSettings => Set<AccountingSettingsEntity>();
    public DbSet<HomeLoanEntity> HomeLoans => Set<HomeLoanEntity>();
    public DbSet<LoanEntity> Loans => Set<LoanEntity>();
    public DbSet<LoanRepaymentEntity> LoanRepayments => Set<LoanRepaymentEntity>();
    public DbSet<PayslipEntity> Payslips => Set<PayslipEntity>();
    public DbSet<PayslipLineEntity> PayslipLines => Set<PayslipLineEntity>();
    public DbSet<UserEntity> Users => Set<UserEntity>();
    public DbSet<UserAccessEntity> UserAccess => Set<UserAccessEntity>();
    public DbSet<UserSessionEntity> UserSessions => Set<UserSessionEntity>();
    public DbSet<AuditEntryEntity> AuditEntries => Set<AuditEntryEntity>();

    /// <summary>
    /// EF Core builds this model once and caches it for later context instances. That is why the
    /// filters refer to instance members instead of capturing a company id here.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base call runs first so the configurations below are applied on top of the default
        // conventions.
        base.OnModelCreating(modelBuilder);

        modelBuilder.ApplyConfiguration(new EntityConfigurations.CompanyEntityTypeConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.AddressEntityTypeConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.ExerciceEntityTypeConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.PeriodEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.NumberingPolicyEntityTypeConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.LegalParametersEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.ProfileEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.EarningEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.FundEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.EmployeeEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.ContractEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.SalaryRevisionEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.FamilySituationEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.AbsenceEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.PublicHolidayEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.IncomeTaxPaymentEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.ExerciceBeneficiariesEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.ReferenceItemEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.AccountingSettingsEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.HomeLoanEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.LoanEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.LoanRepaymentEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.PayslipEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.PayslipLineEntityConfiguration());
        modelBuilder.ApplyConfiguration(new EntityConfigurations.UserEntityTypeConfiguration());

        modelBuilder.Entity<UserAccessEntity>(builder =>
        {
            // The composite key makes each user, company and module triple unique, so inserting
            // the same grant twice conflicts.
            builder.HasKey(x => new { x.UserId, x.CompanyId, x.Module });
            // Deleting a company cascades to its access rows. No navigation property is declared
            // on either side.
            builder.HasOne<CompanyEntity>().WithMany().HasForeignKey(x => x.CompanyId).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<UserSessionEntity>(builder =>
        {
            // Sessions are keyed by their token hash instead of a surrogate id, so lookups go
            // straight to the primary key.
            builder.HasKey(x => x.TokenHash);
            builder.Property(x => x.TokenHash).HasMaxLength(64);
            // Removing a user cascades to all of that user's session rows.
            builder.HasOne<UserEntity>().WithMany().HasForeignKey(x => x.UserId).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.ApplyConfiguration(new EntityConfigurations.AuditEntryEntityConfiguration());

        // Tenant isolation: filter all tenant-scoped entities by current company
        modelBuilder.Entity<ExerciceEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        // For example, with a provider whose current company is A, querying Periods returns only
        // rows whose CompanyId is A. With no provider, !HasCompanyScope is true and rows of every
        // company return.
        modelBuilder.Entity<PeriodEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<NumberingPolicyEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<ProfileEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<EarningEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<FundEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        // Employees also hide soft-deleted rows. The IsDeleted test sits outside the scope check,
        // so it applies even without a provider. Reading deleted employees needs
        // IgnoreQueryFilters, which also drops the company restriction.
        modelBuilder.Entity<EmployeeEntity>().HasQueryFilter(x => !x.IsDeleted && (!HasCompanyScope || x.CompanyId == ActiveCompanyId));
        modelBuilder.Entity<AbsenceEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<PublicHolidayEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<IncomeTaxPaymentEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<ExerciceBeneficiariesEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<ReferenceItemEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<AccountingSettingsEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<HomeLoanEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        modelBuilder.Entity<LoanEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
        // Entity types not listed in this block, such as companies, contracts, payslip lines and
        // users, get no filter from this method.
        modelBuilder.Entity<PayslipEntity>().HasQueryFilter(x => !HasCompanyScope || x.CompanyId == ActiveCompanyId);
    }
}
