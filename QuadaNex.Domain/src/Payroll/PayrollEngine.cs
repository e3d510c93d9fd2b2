using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// The legal computation, as a pure function.
///
/// No entity, no database, no clock, no configuration: only values.
///
/// Everything that varies is in the input: the rate table, the CNSS ceiling, the regime mode, the
/// year-to-date, the working base. The method is the one invariant, and it lives here, once.
/// </summary>
public static class PayrollEngine
{
    public static PayrollResult Calculate(PayrollInput input)
    {
        var legal = input.Legal;
        var profile = input.Profile;

        // Both values are divisors further on, in the proration, the hourly rate and the day-based
        // annualizations.
        if (profile.DaysPerMonth <= 0 || profile.HoursPerDay <= 0)
            throw new QuadaNex.Domain.Exceptions.DomainException("The calculation basis (days per month, hours per day) is required.");

        if (input.Salary < 0)
            throw new QuadaNex.Domain.Exceptions.DomainException("The salary cannot be negative.");

        var rule = legal.RuleOf(input.Employee.Contract);
        var daysPerMonth = profile.DaysPerMonth;
        var perYear = PeriodData.PaymentsPerYear(input.Employee.Frequency);
        var lines = new List<PayrollLine>();

        // 1. Base salary — hours or days actually worked.
        decimal baseSalary, paidDays;
        decimal hourly;

        if (profile.HourlyPay)
        {
            var hours = Math.Max(0, input.HoursWorked);

            // Hourly pay converts hours to days only for reporting. With 7.5 hours per day, 60
            // hours gives 8 paid days.
            paidDays = Math.Round(hours / profile.HoursPerDay, 2, MidpointRounding.AwayFromZero);
            baseSalary = Money.Round(input.Salary * hours);
            hourly = Money.Round(input.Salary);

            lines.Add(new(
                "BASE_SALARY", "Salaire horaire", LineCategory.Earning,
                hours, input.Salary, baseSalary, 0, true, true));
        }
        else
        {
            // Monthly pay starts from the full month, so unpaid days reduce it and worked holidays
            // increase it. Other frequencies use the days actually worked. Both results are
            // floored at zero.
            paidDays =
                input.Employee.Frequency == Enums.PaymentFrequency.Monthly
                    ? Math.Max(0, daysPerMonth - input.UnpaidDays + input.WorkedHolidays)
                    : Math.Max(0, input.DaysWorked);

            baseSalary = Money.Round(input.Salary * paidDays / daysPerMonth);
            // The hourly rate is derived from the monthly salary, so overtime on a salaried
            // profile depends on DaysPerMonth × HoursPerDay.
            hourly = Money.Round(input.Salary / (daysPerMonth * profile.HoursPerDay));

            lines.Add(new(
                "BASE_SALARY", "Salaire de base", LineCategory.Earning,
                paidDays, Math.Round(input.Salary / daysPerMonth, 4, MidpointRounding.AwayFromZero),
                baseSalary, 0, true, true));
        }

        // 2. Overtime — one line per rate, on the hourly rate increased by the overtime percentage.
        decimal overtime = 0;

        if (profile.OvertimeAuto)
        {
            foreach (var o in input.Overtime.Where(o => o.Hours > 0))
            {
                // Each line rounded; the total is the sum of the rounded lines.
                var amount = Money.Round(o.Hours * hourly * (1 + o.Rate / 100));

                overtime += amount;

                lines.Add(new(
                    $"OVERTIME_{o.Rate:0.##}", $"Heures supplémentaires à {o.Rate:0.##} %", LineCategory.Earning,
                    o.Hours, o.Rate, amount, 0, true, true));
            }
        }

        // 3. The earnings. Each one resolved against the base salary (a percentage allowance) or the
        //    employee's amount — and prorated with the days worked when it is a prorated fixed amount.
        var earnings = input.Earnings.Select(e => ResolveEarning(e, baseSalary, paidDays, daysPerMonth)).ToList();

        foreach (var e in earnings)
            lines.Add(new(
                $"EARNING:{e.Input.Code}",
                e.Input.Label,
                LineCategory.Earning,
                0,
                e.Input.PercentOfBase ?? 0,
                e.Amount,
                0,
                e.IncomeTaxBase > 0,
                e.CnssBase > 0));

        // 4. A flat-rate withholding replaces the rest of the computation.
        var isFlatRateTax = rule.IncomeTax == Enums.IncomeTaxMode.FlatRate;
        var earningsTotalForTax = earnings.Sum(e => e.Amount);

        // A flat-rate contract stops here: no seniority, termination payouts, contributions or
        // funds are computed. FlatRateResult builds the whole result from base, overtime and
        // earnings.
        if (isFlatRateTax)
            return FlatRateResult(input, rule, lines, paidDays, baseSalary, overtime, earningsTotalForTax, earnings, hourly, perYear);

        // The seniority bonus — the highest bracket whose threshold the service length exceeds.
        var seniorityYears = ServiceLength.Years(input.Employee.HireDate, input.Period.EndDate);
        var seniorityRate = 0m;

        if (profile.SeniorityAuto && rule.SeniorityEligible)
        {
            // The comparison is strict, so a bracket with OverYears = 5 applies only once the
            // service length is more than 5 years. Overlapping brackets resolve to the highest
            // rate.
            seniorityRate = legal.Seniority
                .Where(b => seniorityYears > b.OverYears)
                .Select(b => b.Rate)
                .DefaultIfEmpty(0)
                .Max();
        }

        // The seniority bonus is computed on the base salary plus the earnings flagged
        // InSeniorityBase. Overtime is not part of this base.
        var earningsBaseTotalForSeniority = baseSalary + earnings.Sum(e => e.SeniorityBase);
        var seniority = Money.Round(earningsBaseTotalForSeniority * seniorityRate / 100);

        if (seniority > 0)
            lines.Add(new(
                "SENIORITY", "Prime d'ancienneté", LineCategory.Earning,
                earningsBaseTotalForSeniority, seniorityRate, seniority, 0, true, true));

        // 5. The end of the contract — the notice and the leave payout are taxable; the severance and
        //    the damages are exempt up to the legal amount, the excess is taxable.
        var termination = input.Termination;
        var endings = (termination?.Notice ?? 0) + (termination?.LeavePayout ?? 0);

        if (termination is { Notice: > 0 })
            lines.Add(new("NOTICE", "Indemnité de préavis", LineCategory.Earning, 0, 0, termination.Notice, 0, true, true));

        if (termination is { LeavePayout: > 0 })
            lines.Add(new("LEAVE_PAYOUT", "Solde de congés payés", LineCategory.Earning, 0, 0, termination.LeavePayout, 0, true, true));

        var endingsExempt = (termination?.Severance ?? 0) + (termination?.Damages ?? 0);
        var endingsTaxable = (termination?.TaxableSeverance ?? 0) + (termination?.TaxableDamages ?? 0);

        if (termination is { Severance: > 0 })
        {
            var severanceTaxable = termination.TaxableSeverance;
            // The line shows only the exempt part; the part above the legal minimum gets its own
            // taxable line, so the two lines together always add up to Severance.
            lines.Add(new("SEVERANCE", "Indemnité de licenciement", LineCategory.Earning, 0, 0, termination.Severance - severanceTaxable, 0, false, false));
            if (severanceTaxable > 0)
                lines.Add(new("SEVERANCE_TAXABLE", "Indemnité de licenciement au-delà du minimum légal (imposable)", LineCategory.Earning, 0, 0, severanceTaxable, 0, true, false));
        }

        if (termination is { Damages: > 0 })
        {
            var damagesTaxable = termination.TaxableDamages;
            lines.Add(new("DAMAGES", "Dommages et intérêts", LineCategory.Earning, 0, 0, termination.Damages - damagesTaxable, 0, false, false));
            if (damagesTaxable > 0)
                lines.Add(new("DAMAGES_TAXABLE", "Dommages et intérêts au-delà du montant légal (imposables)", LineCategory.Earning, 0, 0, damagesTaxable, 0, true, false));
        }

        // gross leaves out the resolved earnings and the exempt termination payouts; those are
        // added separately into each base and into totalGross.
        var gross = baseSalary + overtime + seniority + endings;

        var social = legal.Social;
        // This is the uncapped contribution base: gross plus each earning's CNSS-liable portion.
        // AMO and the fund contributions are not built on it; funds use taxableGross.
        var employerCnss = gross + earnings.Sum(e => e.CnssBase);

        // The CNSS ceiling — prorated to the pay frequency (the statutory amounts are monthly).
        var ceilingPerPeriod = social.MonthlyCeiling * 12m / perYear;
        var cnssBase = Math.Min(employerCnss, ceilingPerPeriod);

        // CNSS on the capped base; family allowances, training and AMO on the uncapped base.
        decimal cnss = 0;
        decimal cnssEmployer = 0;
        decimal amo = 0;
        decimal amoEmployer = 0;

        if (rule.CnssApplicable)
        {
            cnss =
                Pct(cnssBase, social.ShortTermEmployee) +
                Pct(cnssBase, social.LongTermEmployee) +
                Pct(cnssBase, social.JobLossEmployee);

            if (rule.EmployerCnssApplicable)
                cnssEmployer =
                    Pct(cnssBase, social.ShortTermEmployer) +
                    Pct(cnssBase, social.LongTermEmployer) +
                    Pct(cnssBase, social.JobLossEmployer) +
                    Pct(employerCnss, social.FamilyAllowances) +
                    Pct(employerCnss, social.Training);
        }

        if (rule.AmoApplicable)
        {
            amo = Pct(employerCnss, social.AmoEmployee);

            if (rule.EmployerAmoApplicable)
                amoEmployer = Pct(employerCnss, social.AmoEmployer) + Pct(employerCnss, social.AmoSolidarity);
        }

        if (cnss > 0 || cnssEmployer > 0)
            lines.Add(new(
                "CNSS", "C.N.S.S", LineCategory.Contribution, cnssBase,
                cnss > 0 ? (social.ShortTermEmployee + social.LongTermEmployee + social.JobLossEmployee) : 0,
                cnss, cnssEmployer, false, false));

        if (amo > 0 || amoEmployer > 0)
            lines.Add(new(
                "AMO", "A.M.O", LineCategory.Contribution, employerCnss,
                amo > 0 ? social.AmoEmployee : 0, amo, amoEmployer, false, false));

        // 6. The income-tax base — net of the contributions and of the professional expenses.
        // TaxableGross is the income-tax base BEFORE the professional expenses; the benefits in kind
        // are left out of the base the professional expenses are computed on.
        var taxableGross = gross + earnings.Sum(e => e.IncomeTaxBase) + endingsTaxable;

        // Benefits in kind stay in the income-tax base but are taken out of the base the
        // professional expenses are computed on.
        var benefitsInKind = earnings
            .Where(e => e.Input.Kind == Enums.EarningKind.BenefitInKind)
            .Sum(e => e.IncomeTaxBase);

        var (professionalExpenses, professionalExpenseRate) = ProfessionalExpenses(
            input, rule, taxableGross - benefitsInKind, paidDays, perYear);

        var netTaxable = taxableGross - cnss - amo - professionalExpenses;
        var funds = input.Funds.Select(f => ResolveFund(f, taxableGross)).ToList();

        // Employee fund contributions deductible from the income-tax base, up to their cap.
        var deductibleFunds = 0m;

        foreach (var f in funds.Where(f => f.Input.DeductibleFromTax))
            deductibleFunds += Math.Min(f.Employee,
                Money.Round(Math.Max(netTaxable, 0) * f.Input.DeductibleCapPercent / 100));

        netTaxable -= deductibleFunds;

        foreach (var f in funds.Where(f => f.Employee > 0 || f.Employer > 0))
            lines.Add(new(
                $"FUND:{f.Input.Code}", f.Input.Label, LineCategory.Contribution,
                taxableGross, f.Input.EmployeeRate, f.Employee, f.Employer, false, false));

        // The home-loan deduction — within the legal share of the net taxable, on the interest
        // (and the principal for social housing).
        var homeLoanDeduction = 0m;
        var homeLoan = input.HomeLoan;

        // The home-loan deduction is limited to the legal share of the net taxable and to the
        // amount paid. Social housing counts principal as well as interest.
        if (homeLoan != null && netTaxable > 0)
        {
            var deductible = homeLoan.IsSocial
                ? homeLoan.Principal + homeLoan.Interest
                : homeLoan.Interest;

            homeLoanDeduction =
                Money.Round(Math.Min(netTaxable * legal.HomeLoanDeductionRate / 100, deductible));

            netTaxable -= homeLoanDeduction;

            lines.Add(new(
                "HOME_LOAN", "Intérêts du crédit logement", LineCategory.Information,
                deductible, 0, homeLoanDeduction, 0, false, false));
        }

        // netTaxable is rounded and floored here once, after every deduction, so the tax step
        // never receives a negative base.
        netTaxable = Money.Round(Math.Max(netTaxable, 0));

        if (professionalExpenses > 0)
            lines.Add(new(
                "PROFESSIONAL_EXPENSES", "Frais professionnels", LineCategory.Information,
                taxableGross, professionalExpenseRate, professionalExpenses, 0, false, false));

        // 7. The income tax.
        var (incomeTax, bracket, annualDeduction, annualTaxable) = IncomeTax(input, rule, netTaxable, paidDays, perYear);

        if (incomeTax > 0)
            lines.Add(new(
                "INCOME_TAX", "Impôt sur le revenu (I.R)", LineCategory.Tax, netTaxable, bracket.Rate, incomeTax, 0, false, false));
        else if (incomeTax < 0)
            lines.Add(new(
                "INCOME_TAX_REFUND", "Régularisation de l'I.R (restitution)", LineCategory.Adjustment, netTaxable, bracket.Rate, -incomeTax, 0, false, false));

        // 8. The other employee contributions and the net pay.
        var otherFunds = funds.Sum(f => f.Employee);
        var fundsNet = funds.Where(f => f.Input.DeductedFromNet).Sum(f => f.Employee);
        // Exempt termination payouts are added back here because they are paid out but were never
        // part of gross. Only funds flagged DeductedFromNet reduce the pay, while otherFunds
        // reports every employee fund.
        var monthlyNet = gross + earnings.Sum(e => e.NetPay) + endingsExempt - cnss - amo - incomeTax - fundsNet;

        // The CSS — only when the legal content carries one, from its monthly net threshold.
        var css = 0m;
        var cssCeiling = legal.Css;

        // The levy applies to the whole net once the threshold is reached, not only to the part
        // above it. The line's base adds css back to show the net before the levy.
        if (cssCeiling is not null && monthlyNet >= cssCeiling.MonthlyNetThreshold)
        {
            css = Money.Round(monthlyNet * cssCeiling.Rate / 100);
            monthlyNet -= css;

            lines.Add(new("CSS", "C.S.S", LineCategory.Tax, monthlyNet + css, cssCeiling.Rate, css, 0, false, false));
        }

        if (input.Advance > 0)
            lines.Add(new("ADVANCE", "Avance / prêt", LineCategory.Deduction, 0, 0, input.Advance, 0, false, false));

        monthlyNet -= input.Advance;

        // The net pay, rounded up per the profile's rounding.
        var netPay = Money.RoundUp(monthlyNet, profile.Rounding);
        // The adjustment is measured against the net rounded to cents, so it shows only the effect
        // of the profile's rounding.
        var roundingAdjustment = netPay - Money.Round(monthlyNet);

        if (roundingAdjustment != 0)
            lines.Add(new("ROUNDING", "Arrondi", LineCategory.Adjustment, 0, 0, roundingAdjustment, 0, false, false));

        var totalGross = gross + earningsTotalForTax + endingsExempt;
        var employerContributions = cnssEmployer + amoEmployer + funds.Sum(f => f.Employer);

        var snapshot = new PayrollSnapshot(
            professionalExpenseRate,
            bracket.Rate,
            bracket.Deduction,
            annualDeduction,
            seniorityRate,
            seniorityYears,
            hourly,
            annualTaxable);

        return new PayrollResult(
            paidDays,
            baseSalary,
            overtime,
            seniority,
            earningsTotalForTax,
            totalGross,
            employerCnss,
            cnssBase,
            cnss,
            amo,
            taxableGross,
            professionalExpenses,
            netTaxable,
            incomeTax,
            css,
            otherFunds,
            input.Advance,
            Money.Round(monthlyNet),
            roundingAdjustment,
            netPay,
            employerContributions,
            cnss + amo + otherFunds + incomeTax + css,
            lines,
            snapshot,
            taxableGross - benefitsInKind);
    }

    private static decimal Pct(decimal amount, decimal rate) => Money.Round(amount * rate / 100);

    private static ResolvedEarning ResolveEarning(EarningInput e, decimal baseSalary, decimal paidDays, decimal daysPerMonth)
    {
        decimal amount;

        if (e.PercentOfBase is { } percent)
            amount = Money.Round(baseSalary * percent / 100);
        else
            amount = e.Amount;

        // A percentage allowance already follows the prorated base salary, so only fixed amounts
        // are prorated. Prorating a percentage as well would count the absence twice.
        if (e.Prorata && e.PercentOfBase is null)
            amount = Money.Round(amount * paidDays / daysPerMonth);

        return new ResolvedEarning(
            e,
            amount,
            Portion(e.IncomeTax, amount, e.IncomeTaxExemptCap),
            Portion(e.Cnss, amount, e.CnssExemptCap),
            e.InSeniorityBase ? amount : 0,
            e.InNetPay && e.Kind != Enums.EarningKind.BenefitInKind ? amount : 0);
    }

    private static decimal Portion(Enums.TaxRegime regime, decimal amount, decimal cap) =>
        regime switch
        {
            Enums.TaxRegime.Taxable => amount,
            Enums.TaxRegime.Exempt => 0,
            _ => Math.Max(0, amount - cap)
        };

    private sealed record ResolvedEarning(EarningInput Input, decimal Amount, decimal IncomeTaxBase, decimal CnssBase, decimal SeniorityBase, decimal NetPay);

    private static ResolvedFund ResolveFund(FundInput f, decimal baseAmount)
    {
        // A fund with no rate and no fixed amount on either side takes its manual amounts as they
        // are.
        if (f.EmployeeRate <= 0 && f.EmployeeAmount <= 0 && f.EmployerRate <= 0 && f.EmployerAmount <= 0)
            return new ResolvedFund(f, f.ManualEmployee, f.ManualEmployer);

        return new ResolvedFund(
            f,
            f.EmployeeAmount > 0 ? f.EmployeeAmount : Pct(baseAmount, f.EmployeeRate),
            f.EmployerAmount > 0 ? f.EmployerAmount : Pct(baseAmount, f.EmployerRate));
    }

    private sealed record ResolvedFund(FundInput Input, decimal Employee, decimal Employer);

    /// <summary>
    /// The professional expenses: the rate of the range the annualized gain falls in, capped by the
    /// range's annual cap for the period, with an optional per-employee rate.
    /// </summary>
    private static (decimal Amount, decimal Rate) ProfessionalExpenses(
        PayrollInput input,
        ContractRule rule,
        decimal taxableGross,
        decimal paidDays,
        int perYear)
    {
        var table = input.Legal.ProfessionalExpenses;
        if (table.Count == 0) return (0, 0);

        var daysPerYear = input.Profile.DaysPerMonth * 12;
        var cumulative = input.Profile.Regularization == Enums.RegularizationMode.Cumulative &&
                         input.YearToDate.Payslips > 0;

        decimal annualized;
        decimal month;
        decimal gain;

        if (cumulative)
        {
            // The cumulative annualization: the year-to-date base plus this pay's,
            // scaled by days per year over the days paid so far.
            var days = input.YearToDate.PaidDays + paidDays;
            // When the year-to-date expense base is zero, the year-to-date taxable gross is used
            // instead; a positive ExpenseBase always takes precedence.
            gain = (input.YearToDate.ExpenseBase > 0 ? input.YearToDate.ExpenseBase : input.YearToDate.TaxableGross) + taxableGross;
            annualized = days > 0 ? gain * daysPerYear / days : 0;
            // month is the fraction of the year already paid, so the annual cap is prorated the
            // same way the gain was annualized.
            month = days / daysPerYear;
        }
        else
        {
            // The regular computation: annual = current × payments per year.
            gain = taxableGross;
            annualized = taxableGross * perYear;
            month = 1m / perYear;
        }

        var byRegime = table.Where(r => string.Equals(r.Regime, input.Employee.Regime, StringComparison.OrdinalIgnoreCase)).ToList();
        // Ranges are matched on the employee's regime ignoring case; only when none match is the
        // "DEFAULT" regime used, and that comparison is exact.
        if (byRegime.Count == 0) byRegime = table.Where(r => r.Regime == "DEFAULT").ToList();

        // The range whose cap reaches the annualized gain, else the highest range.
        var range = byRegime.OrderBy(r => r.UpToAnnualGross ?? decimal.MaxValue)
                            .FirstOrDefault(r => r.UpToAnnualGross is null || annualized <= r.UpToAnnualGross)
                    ?? byRegime.OrderBy(r => r.UpToAnnualGross ?? decimal.MaxValue).LastOrDefault();

        if (range is null) return (0, 0);

        // The per-employee override: the rate a payslip uses in place of the table's.
        var rate = input.Employee.ProfessionalExpenseRateOverride is > 0
            ? input.Employee.ProfessionalExpenseRateOverride.GetValueOrDefault()
            : range.Rate;

        var amount = Math.Min(
            gain * rate / 100,
            range.AnnualCap * month);

        // Cumulative: the part already deducted on the previous payslips is not deducted twice.
        if (cumulative)
            amount -= input.YearToDate.ProfessionalExpenses;

        return (Money.Round(Math.Max(amount, 0)), rate);
    }

    /// <summary>
    /// The income tax on the scale's brackets, less the family deduction. The <em>cumulative</em>
    /// mode annualizes the year's base by the days paid and deducts the tax already withheld; the
    /// <em>regular</em> mode, at the exercise's last pay, recomputes the year's tax on the cumulated
    /// base and deducts what the previous pays withheld; otherwise each pay bears its share of the
    /// annual tax.
    /// </summary>
    private static (decimal Ir, IncomeTaxBracket Bracket, decimal AnnualDeduction, decimal AnnualTaxable) IncomeTax(
        PayrollInput input,
        ContractRule rule,
        decimal netTaxable,
        decimal paidDays,
        int perYear)
    {
        var legal = input.Legal;
        var applied = new IncomeTaxBracket(null, 0, 0);

        // The family deduction per dependant, up to the statutory number of dependants.
        var dependants = Math.Min(Math.Max(input.Employee.Dependants, 0), legal.FamilyDeduction.MaxDependants);
        var dependantAmount = legal.FamilyDeduction.AnnualPerDependant;
        // This is the per-pay share of the annual deduction. The number of dependants is clamped
        // between 0 and the statutory maximum.
        var familyDeduction = dependants * dependantAmount / perYear;

        // Any mode other than progressive withholds no tax here; the family deduction and the
        // annualized base are still reported.
        if (rule.IncomeTax != Enums.IncomeTaxMode.Progressive)
            return (0, applied, familyDeduction, netTaxable * perYear);

        var ytd = input.YearToDate;

        if (input.Profile.Regularization == Enums.RegularizationMode.Cumulative && ytd.Payslips > 0)
        {
            var daysPerYear = input.Profile.DaysPerMonth * 12;
            var days = ytd.PaidDays + paidDays;

            if (days <= 0) return (0, applied, familyDeduction, 0);

            var cumulativeGross = ytd.NetTaxable + netTaxable;
            // Days paid so far are scaled to a full year. With 26 days per month, daysPerYear is
            // 312; after 52 year-to-date days plus 26 this pay, the cumulated base is multiplied
            // by 312 / 78 = 4.
            var gainAnnualized = cumulativeGross * daysPerYear / days;
            var bracket = legal.BracketFor(gainAnnualized);

            // The bracket's deduction prorated to the days paid, the family deduction for every
            // cumulated pay, less the tax already withheld.
            var ir = cumulativeGross * bracket.Rate / 100
                     - bracket.Deduction * days / daysPerYear
                     - dependants * dependantAmount * (ytd.Payslips + 1) / perYear
                     - ytd.IncomeTax;

            // Cumulative mode never goes below zero: if more tax has already been withheld than
            // the year-to-date computation calls for, this pay withholds nothing rather than
            // refunding.
            return (Money.Round(Math.Max(ir, 0)), bracket, familyDeduction, gainAnnualized);
        }

        var annualGross = netTaxable * perYear;

        // Regular mode at the exercise's last pay:
        // one bracket application to the cumulated base, its tax less what previous pays paid.
        if (input.Profile.Regularization == Enums.RegularizationMode.Annual &&
            input.Period.IsLastOfExercice &&
            ytd.Payslips > 0)
        {
            var cumulativeGross = ytd.NetTaxable + netTaxable;
            // The year is projected from the number of pays, not from the days: three previous
            // payslips plus this one with a monthly frequency gives cumulativeGross × 12 / 4.
            var annualGain = cumulativeGross * perYear / (ytd.Payslips + 1);
            var bracket = legal.BracketFor(annualGain);

            var ir = cumulativeGross * bracket.Rate / 100
                     - bracket.Deduction * (ytd.Payslips + 1) / perYear
                     - dependants * dependantAmount * (ytd.Payslips + 1) / perYear;

            // Unlike the cumulative mode, the tax already withheld is subtracted after the floor
            // at zero, so the result can be negative; a negative value becomes the
            // INCOME_TAX_REFUND adjustment line in Calculate.
            return (Money.Round(Math.Max(ir, 0) - ytd.IncomeTax), bracket, familyDeduction, annualGain);
        }

        var bracketRegular = legal.BracketFor(annualGross);

        // Regular pay: the bracket is chosen on the annualized base, then each pay bears 1/perYear
        // of the bracket deduction and of the family deduction.
        return (Money.Round(Math.Max(netTaxable * bracketRegular.Rate / 100 - bracketRegular.Deduction / perYear - familyDeduction, 0)), bracketRegular, familyDeduction, annualGross);
    }

    private static PayrollResult FlatRateResult(
        PayrollInput input,
        ContractRule rule,
        List<PayrollLine> lines,
        decimal paidDays,
        decimal baseSalary,
        decimal overtime,
        decimal earningsTotal,
        List<ResolvedEarning> earnings,
        decimal hourly,
        int perYear)
    {
        var gross = baseSalary + overtime + earningsTotal;
        // The flat rate applies to the full gross, earnings included, with no exemption caps and
        // no deductions.
        var tax = Money.Round(gross * rule.FlatRate / 100);

        if (tax > 0)
            lines.Add(new("INCOME_TAX", "Retenue à la source", LineCategory.Tax, gross, rule.FlatRate, tax, 0, false, false));

        if (input.Advance > 0)
            lines.Add(new("ADVANCE", "Avance / prêt", LineCategory.Deduction, 0, 0, input.Advance, 0, false, false));

        var monthlyNet = baseSalary + overtime + earnings.Sum(e => e.NetPay) - tax - input.Advance;
        var netPay = Money.RoundUp(monthlyNet, input.Profile.Rounding);
        var roundingAdjustment = netPay - Money.Round(monthlyNet);

        if (roundingAdjustment != 0)
            lines.Add(new("ROUNDING", "Arrondi", LineCategory.Adjustment, 0, 0, roundingAdjustment, 0, false, false));

        var snapshot = new PayrollSnapshot(
            0,
            rule.FlatRate,
            0,
            0,
            0,
            0,
            hourly,
            gross * perYear);

        return new PayrollResult(
            paidDays,
            baseSalary,
            overtime,
            0,
            earningsTotal,
            gross,
            gross,
            0,
            0,
            0,
            gross,
            0,
            gross,
            tax,
            0,
            0,
            input.Advance,
            Money.Round(monthlyNet),
            roundingAdjustment,
            netPay,
            0,
            tax,
            lines,
            snapshot,
            0);
    }
}
