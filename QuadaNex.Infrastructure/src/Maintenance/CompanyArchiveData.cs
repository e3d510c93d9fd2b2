/*
 * Holds a company archive in two parts: CompanyArchiveManifest is the header, with a format name,
 * a format version and company details, and CompanyArchiveData carries the rows as one list per
 * table. Every list starts empty, so a fresh instance holds no rows and CompanyRows then yields
 * nothing. CompanyRows chains the lists with deferred Concat calls in their declared order, from
 * reference items through payslips and payslip lines to loan repayments. Rows added to those lists
 * before the sequence is enumerated are therefore included.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Maintenance;

/// <summary>L'en-tête d'une archive de dossier (<c>manifest.json</c>).</summary>
internal sealed class CompanyArchiveManifest
{
    /// <summary>
    /// Names the archive kind; a manifest created without setting it carries this value.
    /// </summary>
    public string Format { get; set; } = "QuadaNex.Dossier";
    /// <summary>
    /// Layout version of the archive, 1 for any manifest created without setting it.
    /// </summary>
    public int FormatVersion { get; set; } = 1;
    /// <summary>
    /// Null on a new manifest until company details are assigned.
    /// </summary>
    public CompanyBackupInfoDto? Company { get; set; }
}

/// <summary>Les lignes d'un dossier (<c>data.json</c>), table par table.</summary>
internal sealed class CompanyArchiveData
{
    /// <summary>
    /// The company row itself, kept apart from the lists and never yielded by CompanyRows; null
    /// until set.
    /// </summary>
    public CompanyEntity? Company { get; set; }
    public List<ReferenceItemEntity> ReferenceItems { get; set; } = [];
    public List<ProfileEntity> Profiles { get; set; } = [];
    public List<EarningEntity> Earnings { get; set; } = [];
    public List<FundEntity> Funds { get; set; } = [];
    public List<PublicHolidayEntity> PublicHolidays { get; set; } = [];
    public List<NumberingPolicyEntity> NumberingPolicies { get; set; } = [];
    public List<AccountingSettingsEntity> AccountingSettings { get; set; } = [];
    public List<ExerciceEntity> Exercices { get; set; } = [];
    public List<PeriodEntity> Periods { get; set; } = [];
    public List<ExerciceBeneficiariesEntity> ExerciceBeneficiaries { get; set; } = [];
    public List<IncomeTaxPaymentEntity> IncomeTaxPayments { get; set; } = [];
    public List<EmployeeEntity> Employees { get; set; } = [];
    public List<ContractEntity> Contracts { get; set; } = [];
    public List<SalaryRevisionEntity> SalaryRevisions { get; set; } = [];
    public List<FamilySituationEntity> FamilySituations { get; set; } = [];
    public List<AbsenceEntity> Absences { get; set; } = [];
    public List<LoanEntity> Loans { get; set; } = [];
    public List<HomeLoanEntity> HomeLoans { get; set; } = [];
    public List<PayslipEntity> Payslips { get; set; } = [];
    /// <summary>
    /// Payslip lines have their own list beside the payslips, and CompanyRows yields them right
    /// after all payslips.
    /// </summary>
    public List<PayslipLineEntity> PayslipLines { get; set; } = [];
    /// <summary>
    /// Last list in CompanyRows, after payslips and payslip lines.
    /// </summary>
    public List<LoanRepaymentEntity> LoanRepayments { get; set; } = [];

    /// <summary>Les paramètres légaux cités par les bulletins ; communs à tous les dossiers.</summary>
    public List<LegalParametersEntity> LegalParameters { get; set; } = [];

    /// <summary>
    /// Toutes les lignes propres au dossier, hors le dossier, son adresse et les paramètres légaux
    /// (référentiel commun, dont les Guid ne sont pas renouvelés).
    /// </summary>
    public IEnumerable<object> CompanyRows() =>
        ReferenceItems.Cast<object>()
            .Concat(Profiles).Concat(Earnings).Concat(Funds).Concat(PublicHolidays)
            .Concat(NumberingPolicies).Concat(AccountingSettings).Concat(Exercices).Concat(Periods)
            .Concat(ExerciceBeneficiaries).Concat(IncomeTaxPayments).Concat(Employees).Concat(Contracts)
            .Concat(SalaryRevisions).Concat(FamilySituations).Concat(Absences).Concat(Loans)
            .Concat(HomeLoans).Concat(Payslips).Concat(PayslipLines).Concat(LoanRepayments);
}
