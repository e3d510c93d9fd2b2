using System.Text.Json;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Mapping;

/// <summary>Extension methods translating HR payroll domain entities to their EF Core entity classes.</summary>
internal static partial class EntityMappers
{
    // LegalParameters — the full content is a single JSON document.
    public static LegalParameters ToDomain(this LegalParametersEntity e) => new(
        e.Id,
        e.Code,
        e.Label,
        e.ValidFrom,
        e.ValidTo,
        e.Source,
        (QuadaNex.Domain.Enums.ParameterStatus)e.Status,
        JsonSerializer.Deserialize<LegalContent>(e.ContentJson, Json)
            ?? throw new InvalidOperationException("The legal parameters are empty."));

    public static LegalParametersEntity ToEntity(this LegalParameters d) => new()
    {
        Id = d.Id,
        Code = d.Code,
        Label = d.Label,
        ValidFrom = d.ValidFrom,
        ValidTo = d.ValidTo,
        Source = d.Source,
        Status = (int)d.Status,
        ContentJson = JsonSerializer.Serialize(d.Content, Json),
        CreatedAt = d.CreatedAt,
        UpdatedAt = d.UpdatedAt,
    };

    // Profile — the working week is stored as comma-separated DayStatus ordinals.
    public static Profile ToDomain(this ProfileEntity e) => Profile.Restore(
        e.Id,
        e.CompanyId,
        e.Name,
        e.IsDefault,
        e.DaysPerMonth,
        e.HoursPerDay,
        [.. e.WorkingWeek.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(v => (QuadaNex.Domain.Enums.DayStatus)int.Parse(v))],
        e.SeniorityAuto,
        e.OvertimeAuto,
        (QuadaNex.Domain.Enums.RegularizationMode)e.Regularization,
        (QuadaNex.Domain.Enums.NetRounding)e.Rounding,
        e.PayslipModel);

    public static ProfileEntity ToEntity(this Profile d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        Name = d.Name,
        IsDefault = d.IsDefault,
        DaysPerMonth = d.DaysPerMonth,
        HoursPerDay = d.HoursPerDay,
        WorkingWeek = string.Join(',', d.WorkingWeek.Select(w => (int)w)),
        SeniorityAuto = d.SeniorityAuto,
        OvertimeAuto = d.OvertimeAuto,
        Regularization = (int)d.Regularization,
        Rounding = (int)d.Rounding,
        PayslipModel = d.PayslipModel,
    };

    // Earning
    public static Earning ToDomain(this EarningEntity e) => Earning.Restore(
        e.Id,
        e.CompanyId,
        e.Code,
        e.Label,
        (QuadaNex.Domain.Enums.EarningKind)e.Kind,
        e.PercentOfBase,
        e.DefaultAmount,
        e.Prorata,
        (QuadaNex.Domain.Enums.TaxRegime)e.IncomeTax,
        e.IncomeTaxExemptCap,
        (QuadaNex.Domain.Enums.TaxRegime)e.Cnss,
        e.CnssExemptCap,
        e.InSeniorityBase,
        e.AccountingAccount,
        e.EdiCode,
        e.IsActive);

    public static EarningEntity ToEntity(this Earning d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        Code = d.Code,
        Label = d.Label,
        Kind = (int)d.Kind,
        PercentOfBase = d.PercentOfBase,
        DefaultAmount = d.DefaultAmount,
        Prorata = d.Prorata,
        IncomeTax = (int)d.IncomeTax,
        IncomeTaxExemptCap = d.IncomeTaxExemptCap,
        Cnss = (int)d.Cnss,
        CnssExemptCap = d.CnssExemptCap,
        InSeniorityBase = d.InSeniorityBase,
        AccountingAccount = d.AccountingAccount,
        EdiCode = d.EdiCode,
        IsActive = d.IsActive,
    };

    // Fund
    public static Fund ToDomain(this FundEntity e) => Fund.Restore(
        e.Id,
        e.CompanyId,
        e.Code,
        e.Label,
        e.EmployeeRate,
        e.EmployeeAmount,
        e.EmployerRate,
        e.EmployerAmount,
        e.DeductibleFromTax,
        e.DeductibleCapPercent,
        e.DeductedFromNet,
        e.IsRetirement,
        e.EmployeeAccount,
        e.EmployerAccount,
        e.ExpenseAccount,
        e.IsActive);

    public static FundEntity ToEntity(this Fund d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        Code = d.Code,
        Label = d.Label,
        EmployeeRate = d.EmployeeRate,
        EmployeeAmount = d.EmployeeAmount,
        EmployerRate = d.EmployerRate,
        EmployerAmount = d.EmployerAmount,
        DeductibleFromTax = d.DeductibleFromTax,
        DeductibleCapPercent = d.DeductibleCapPercent,
        DeductedFromNet = d.DeductedFromNet,
        IsRetirement = d.IsRetirement,
        EmployeeAccount = d.EmployeeAccount,
        EmployerAccount = d.EmployerAccount,
        ExpenseAccount = d.ExpenseAccount,
        IsActive = d.IsActive,
    };

    // Employee — with its contract, salary-revision and family-situation child collections
    public static Employee ToDomain(this EmployeeEntity e) => Employee.Restore(
        e.Id,
        e.CompanyId,
        e.Number,
        e.FirstName,
        e.LastName,
        e.BirthDate,
        e.Sex is null ? null : (QuadaNex.Domain.Enums.Sex)e.Sex,
        e.Nationality,
        e.NationalId,
        e.CnssNumber,
        e.PprNumber,
        e.TaxId,
        e.ResidencePermit,
        e.AddressJson is null ? null : FromJson<Address>(e.AddressJson),
        e.Phone,
        e.Email,
        e.Department,
        e.JobTitle,
        e.BankAccountJson is null ? null : FromJson<BankAccount>(e.BankAccountJson),
        e.HireDate,
        e.TerminationDate,
        (QuadaNex.Domain.Enums.EmployeeSituation)e.Situation,
        e.Contracts.Select(c => new Contract(c.Id, (QuadaNex.Domain.Enums.ContractType)c.Type, c.StartDate, c.EndDate,
            c.ProfileId, (QuadaNex.Domain.Enums.PaymentFrequency)c.Frequency, c.Regime, c.TerminationReason, c.HourlyPay)),
        e.Salaries.Select(s => new SalaryRevision(s.Id, s.EffectiveFrom, s.BaseSalary, s.Reason)),
        e.Families.Select(f => new FamilySituation(f.Id, f.EffectiveFrom, (QuadaNex.Domain.Enums.MaritalStatus)f.MaritalStatus, f.Children, f.Dependants)),
        e.Etag is null ? null : Convert.ToBase64String(e.Etag),
        e.CreatedAt,
        e.UpdatedAt,
        e.CreatedBy,
        e.UpdatedBy,
        (QuadaNex.Domain.Enums.PaymentMethod)e.PaymentMethod,
        FromJson<List<OtherIdentifier>>(e.OtherIdentifiersJson),
        FromJson<CimrAffiliation>(e.CimrJson),
        FromTagsJson(e.TagsJson),
        FromJson<LeaveOpening>(e.LeaveOpeningJson));

    /// <summary>
    /// Builds the root row first and then the three child collections. Each child row is stamped
    /// with the employee's Id so its foreign key is set directly on the row.
    /// </summary>
    public static EmployeeEntity ToEntity(this Employee d)
    {
        // Address, BankAccount, Cimr and LeaveOpening go through ToJson, which stores null when
        // the value is null. Empty OtherIdentifiers and Tags lists are also stored as null, and on
        // load the helpers return null for those columns. The string Etag is decoded from base64
        // back to bytes, and Convert.FromBase64String throws FormatException if the string is not
        // valid base64.
        var entity = new EmployeeEntity
        {
            Id = d.Id,
            CompanyId = d.CompanyId,
            Number = d.Number,
            FirstName = d.FirstName,
            LastName = d.LastName,
            BirthDate = d.BirthDate,
            Sex = d.Sex is null ? null : (int?)d.Sex,
            Nationality = d.Nationality,
            NationalId = d.NationalId,
            CnssNumber = d.CnssNumber,
            PprNumber = d.PprNumber,
            TaxId = d.TaxId,
            ResidencePermit = d.ResidencePermit,
            AddressJson = ToJson(d.Address),
            Phone = d.Phone,
            Email = d.Email,
            Department = d.Department,
            JobTitle = d.JobTitle,
            BankAccountJson = ToJson(d.BankAccount),
            PaymentMethod = (int)d.PaymentMethod,
            OtherIdentifiersJson = d.OtherIdentifiers.Count == 0 ? null : ToJson(d.OtherIdentifiers.ToList()),
            CimrJson = ToJson(d.Cimr),
            LeaveOpeningJson = ToJson(d.LeaveOpening),
            TagsJson = d.Tags.Count == 0 ? null : ToTagsJson(d.Tags),
            HireDate = d.HireDate,
            TerminationDate = d.TerminationDate,
            Situation = (int)d.Situation,
            Etag = d.Etag is null ? null : Convert.FromBase64String(d.Etag),
            CreatedAt = d.CreatedAt,
            UpdatedAt = d.UpdatedAt,
            CreatedBy = d.CreatedBy,
            UpdatedBy = d.UpdatedBy,
        };
        entity.Contracts = d.Contracts.Select(c => new ContractEntity
        {
            Id = c.Id,
            EmployeeId = d.Id,
            Type = (int)c.Type,
            StartDate = c.StartDate,
            EndDate = c.EndDate,
            ProfileId = c.ProfileId,
            Frequency = (int)c.Frequency,
            Regime = c.Regime,
            TerminationReason = c.TerminationReason,
            HourlyPay = c.HourlyPay
        }).ToList();
        // Salary revisions are copied as they are, each with its own Id, date and base salary.
        entity.Salaries = d.Salaries.Select(s => new SalaryRevisionEntity
        {
            Id = s.Id,
            EmployeeId = d.Id,
            EffectiveFrom = s.EffectiveFrom,
            BaseSalary = s.BaseSalary,
            Reason = s.Reason
        }).ToList();
        // MaritalStatus is stored as an integer. Children and Dependants are copied as counts.
        entity.Families = d.Families.Select(f => new FamilySituationEntity
        {
            Id = f.Id,
            EmployeeId = d.Id,
            EffectiveFrom = f.EffectiveFrom,
            MaritalStatus = (int)f.MaritalStatus,
            Children = f.Children,
            Dependants = f.Dependants
        }).ToList();
        return entity;
    }

    // Absence
    public static Absence ToDomain(this AbsenceEntity e) => Absence.Restore(
        e.Id,
        e.CompanyId,
        e.EmployeeId,
        (QuadaNex.Domain.Enums.AbsenceType)e.Type,
        e.StartDate,
        e.EndDate,
        (QuadaNex.Domain.Enums.HalfDay)e.HalfDay,
        e.Note);

    /// <summary>
    /// Type and HalfDay are stored as their integer enum values. The date range and note are copied
    /// unchanged.
    /// </summary>
    public static AbsenceEntity ToEntity(this Absence d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        EmployeeId = d.EmployeeId,
        Type = (int)d.Type,
        StartDate = d.StartDate,
        EndDate = d.EndDate,
        HalfDay = (int)d.HalfDay,
        Note = d.Note,
    };

    // AccountingSettings — the full accounts map as one JSON dictionary.
    public static AccountingSettings ToDomain(this AccountingSettingsEntity e) => AccountingSettings.Restore(
        e.Id,
        e.CompanyId,
        JsonSerializer.Deserialize<Dictionary<string, string>>(e.AccountsJson)
            ?.Where(x => Enum.TryParse<QuadaNex.Domain.Enums.AccountKey>(x.Key, out _))
            .ToDictionary(x => Enum.Parse<QuadaNex.Domain.Enums.AccountKey>(x.Key), x => x.Value)
            ?? new Dictionary<QuadaNex.Domain.Enums.AccountKey, string>());

    public static AccountingSettingsEntity ToEntity(this AccountingSettings d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        AccountsJson = JsonSerializer.Serialize(d.Accounts.ToDictionary(x => x.Key.ToString(), x => x.Value)),
    };

    // ReferenceItem
    public static ReferenceItem ToDomain(this ReferenceItemEntity e) => ReferenceItem.Restore(
        e.Id, e.CompanyId, (QuadaNex.Domain.Enums.ReferenceKind)e.Kind, e.Code, e.Label, e.ParentId);

    /// <summary>
    /// ParentId is copied unchanged, so a link from one reference item to another survives the
    /// round trip.
    /// </summary>
    public static ReferenceItemEntity ToEntity(this ReferenceItem d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        Kind = (int)d.Kind,
        Code = d.Code,
        Label = d.Label,
        ParentId = d.ParentId
    };

    // IncomeTaxPayment
    public static IncomeTaxPayment ToDomain(this IncomeTaxPaymentEntity e) => IncomeTaxPayment.Restore(
        e.Id, e.CompanyId, e.ExerciceId, e.Month, e.PaymentDate, e.Principal, e.Penalty, e.Surcharge,
        (QuadaNex.Domain.Enums.PaymentMethod)e.Method, e.ReceiptNumber);

    /// <summary>
    /// Method reuses the PaymentMethod enum and is stored as an integer. The amounts are copied
    /// without conversion.
    /// </summary>
    public static IncomeTaxPaymentEntity ToEntity(this IncomeTaxPayment d) => new()
    {
        Id = d.Id, CompanyId = d.CompanyId, ExerciceId = d.ExerciceId, Month = d.Month,
        PaymentDate = d.PaymentDate, Principal = d.Principal, Penalty = d.Penalty, Surcharge = d.Surcharge,
        Method = (int)d.Method, ReceiptNumber = d.ReceiptNumber
    };

    // ExerciceBeneficiaries — plans + stock options in one JSON per collection
    public static ExerciceBeneficiaries ToDomain(this ExerciceBeneficiariesEntity e) =>
        ExerciceBeneficiaries.Restore(e.Id, e.CompanyId, e.ExerciceId,
            FromJson<List<SavingsPlan>>(e.PlansJson) ?? new(),
            FromJson<List<StockOptionGrant>>(e.StockOptionsJson) ?? new());

    public static ExerciceBeneficiariesEntity ToEntity(this ExerciceBeneficiaries d) => new()
    {
        Id = d.Id, CompanyId = d.CompanyId, ExerciceId = d.ExerciceId,
        PlansJson = d.Plans.Count == 0 ? null : ToJson(d.Plans.ToList()),
        StockOptionsJson = d.StockOptions.Count == 0 ? null : ToJson(d.StockOptions.ToList())
    };

    // PublicHoliday
    public static PublicHoliday ToDomain(this PublicHolidayEntity e) => PublicHoliday.Restore(
        e.Id, e.CompanyId, e.Label, e.StartDate, e.EndDate);

    /// <summary>
    /// A plain copy of the label and the date range.
    /// </summary>
    public static PublicHolidayEntity ToEntity(this PublicHoliday d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        Label = d.Label,
        StartDate = d.StartDate,
        EndDate = d.EndDate
    };

    // Loan
    public static Loan ToDomain(this LoanEntity e) => Loan.Restore(
        e.Id, e.CompanyId, e.EmployeeId, (QuadaNex.Domain.Enums.LoanType)e.Type,
        e.Date, e.Amount, e.Months, e.StartDate, e.IsAutomatic, e.Note);

    /// <summary>
    /// Type is stored as an integer. The amount, the month count and the start date are copied
    /// unchanged.
    /// </summary>
    public static LoanEntity ToEntity(this Loan d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        EmployeeId = d.EmployeeId,
        Type = (int)d.Type,
        Date = d.Date,
        Amount = d.Amount,
        Months = d.Months,
        StartDate = d.StartDate,
        IsAutomatic = d.IsAutomatic,
        Note = d.Note
    };

    // HomeLoan
    public static HomeLoan ToDomain(this HomeLoanEntity e) => HomeLoan.Restore(
        e.Id, e.CompanyId, e.EmployeeId, (QuadaNex.Domain.Enums.HomeLoanType)e.Type,
        e.Principal, e.AnnualRate, e.Months, e.FirstDueDate, e.Lender, e.Note);

    /// <summary>
    /// Type is stored as an integer. AnnualRate, Principal and Months are copied as they are, with
    /// no scaling.
    /// </summary>
    public static HomeLoanEntity ToEntity(this HomeLoan d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        EmployeeId = d.EmployeeId,
        Type = (int)d.Type,
        Principal = d.Principal,
        AnnualRate = d.AnnualRate,
        Months = d.Months,
        FirstDueDate = d.FirstDueDate,
        Lender = d.Lender,
        Note = d.Note
    };

    // Payslip — the computed figures live in their own columns; the snapshot is one
    // JSON object; the lines are child rows stamped with their Order so line order
    // survives the store. The inputs are stored as JSON.
    public static Payslip ToDomain(this PayslipEntity e)
    {
        // The figures are rebuilt only when HasResult is set, which ToEntity sets from whether a
        // result exists. Child lines are sorted by their stored Order, because rows loaded from
        // the store come back in no guaranteed order. A row flagged HasResult whose SnapshotJson
        // is null or blank throws instead of loading. ExpenseBase is the last constructor
        // argument, even though it sits among the other figures in ToEntity.
        PayrollResult? result = e.HasResult
            ? new PayrollResult(
                e.PaidDays,
                e.BaseSalary,
                e.OvertimeAmount,
                e.SeniorityAmount,
                e.EarningsAmount,
                e.GrossSalary,
                e.CnssBase,
                e.CnssCeilinged,
                e.CnssEmployee,
                e.AmoEmployee,
                e.TaxableGross,
                e.ProfessionalExpenses,
                e.NetTaxable,
                e.IncomeTax,
                e.Css,
                e.FundsEmployee,
                e.Advance,
                e.NetBeforeRounding,
                e.Rounding,
                e.NetSalary,
                e.EmployerContributions,
                e.TotalDeductions,
                new List<PayrollLine>(e.Lines.OrderBy(l => l.Order).Select(l => new PayrollLine(
                    l.Code,
                    l.Label,
                    (QuadaNex.Domain.Enums.LineCategory)l.Category,
                    l.Base,
                    l.Rate,
                    l.EmployeeAmount,
                    l.EmployerAmount,
                    l.TaxableForIncomeTax,
                    l.TaxableForCnss))),
                FromJson<PayrollSnapshot>(e.SnapshotJson) ?? throw new InvalidOperationException("The payslip snapshot is missing."),
                e.ExpenseBase)
            : null;
        // Null or blank InputsJson falls back to PayslipInputs.Empty, so the payslip always gets
        // inputs. A missing legal-parameters status stays null, and the Etag bytes are turned back
        // into a base64 string.
        return Payslip.Restore(
            e.Id,
            e.CompanyId,
            e.Number,
            e.EmployeeId,
            e.PeriodId,
            e.ProfileId,
            e.Fortnight,
            (QuadaNex.Domain.Enums.PayslipStatus)e.Status,
            FromJson<PayslipInputs>(e.InputsJson) ?? PayslipInputs.Empty,
            result,
            e.LegalParametersId,
            e.LegalParametersStatus is null ? null : (QuadaNex.Domain.Enums.ParameterStatus)e.LegalParametersStatus,
            e.ValidatedAt,
            e.ValidatedBy,
            e.LoanDeduction,
            e.Etag is null ? null : Convert.ToBase64String(e.Etag),
            e.CreatedAt,
            e.UpdatedAt,
            e.CreatedBy,
            e.UpdatedBy,
            e.IsLegacy);
    }

    public static PayslipEntity ToEntity(this Payslip d)
    {
        var result = d.Result;
        var entity = new PayslipEntity
        {
            Id = d.Id,
            CompanyId = d.CompanyId,
            Number = d.Number,
            EmployeeId = d.EmployeeId,
            PeriodId = d.PeriodId,
            ProfileId = d.ProfileId,
            Fortnight = d.Fortnight,
            Status = (int)d.Status,
            InputsJson = JsonSerializer.Serialize(d.Inputs, Json),
            LegalParametersId = d.LegalParametersId,
            LegalParametersStatus = d.LegalParametersStatus is null ? null : (int?)d.LegalParametersStatus,
            ValidatedAt = d.ValidatedAt,
            ValidatedBy = d.ValidatedBy,
            Etag = d.Etag is null ? null : Convert.FromBase64String(d.Etag),
            CreatedAt = d.CreatedAt,
            UpdatedAt = d.UpdatedAt,
            CreatedBy = d.CreatedBy,
            UpdatedBy = d.UpdatedBy,
            LoanDeduction = d.LoanDeduction,
            HasResult = result is not null,
            IsLegacy = d.IsLegacy,
        };
        // With no result, the figure columns, SnapshotJson and Lines keep the default values of a
        // new entity.
        if (result is null)
        {
            return entity;
        }

        entity.PaidDays = result.PaidDays;
        entity.BaseSalary = result.BaseSalary;
        entity.OvertimeAmount = result.OvertimeAmount;
        entity.SeniorityAmount = result.SeniorityAmount;
        entity.EarningsAmount = result.EarningsAmount;
        entity.GrossSalary = result.GrossSalary;
        entity.CnssBase = result.CnssBase;
        entity.CnssCeilinged = result.CnssCeilinged;
        entity.CnssEmployee = result.CnssEmployee;
        entity.AmoEmployee = result.AmoEmployee;
        entity.TaxableGross = result.TaxableGross;
        entity.ProfessionalExpenses = result.ProfessionalExpenses;
        entity.ExpenseBase = result.ExpenseBase;
        entity.NetTaxable = result.NetTaxable;
        entity.IncomeTax = result.IncomeTax;
        entity.Css = result.Css;
        entity.FundsEmployee = result.FundsEmployee;
        entity.Advance = result.Advance;
        entity.NetBeforeRounding = result.NetBeforeRounding;
        entity.Rounding = result.Rounding;
        entity.NetSalary = result.NetSalary;
        entity.EmployerContributions = result.EmployerContributions;
        entity.TotalDeductions = result.TotalDeductions;
        entity.SnapshotJson = ToJson(result.Snapshot);
        var order = 0;
        // Each line gets a fresh Guid on every mapping, so line rows keep no stable Id from one
        // save to the next.
        entity.Lines = result.Lines.Select(l => new PayslipLineEntity
        {
            Id = Guid.NewGuid(),
            PayslipId = d.Id,
            Order = order++,
            Code = l.Code,
            Label = l.Label,
            Category = (int)l.Category,
            Base = l.Base,
            Rate = l.Rate,
            EmployeeAmount = l.EmployeeAmount,
            EmployerAmount = l.EmployerAmount,
            TaxableForIncomeTax = l.TaxableForIncomeTax,
            TaxableForCnss = l.TaxableForCnss
        }).ToList();
        return entity;
    }
}
