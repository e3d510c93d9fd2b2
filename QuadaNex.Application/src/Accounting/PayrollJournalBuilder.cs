using QuadaNex.Application.Dto;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Accounting;

/// <summary>
/// Construit l'écriture comptable d'un ensemble de bulletins — paie du mois — à partir du code plan
/// de chaque rubrique, de chaque fonds et de chaque organisme (CNSS/AMO).
/// </summary>
public static class PayrollJournalBuilder
{
    /// <summary>
    /// Builds one journal from all payslips. Amounts with the same account and label are merged
    /// across payslips, so the result holds one line per account and label, not one per employee.
    /// </summary>
    public static AccountingJournalDto Build(string periodLabel, DateTime date,
        IReadOnlyList<Payslip> payslips,
        IReadOnlyDictionary<AccountKey, string> accounts,
        IReadOnlyDictionary<string, Earning> earningsByCode,
        IReadOnlyDictionary<string, Fund> fundsByCode)
    {
        // Filled at the end: first one warning per label that has no account, then at most one
        // imbalance warning.
        var warnings = new List<string>();
        var lines = new List<AccountingLineDto>();
        // A sorted set, so each missing label is reported once, in label order, however many
        // payslips use it. Labels that differ only in case count as one.
        var missing = new SortedSet<string>(StringComparer.CurrentCultureIgnoreCase);

        foreach (var payslip in payslips)
        {
            // Gross pay goes to the debit and everything owed goes to the credit. The journal
            // balances only if the payslip result itself adds up.
            var result = payslip.Result;

            // Le brut : salaire de base, prime d'ancienneté et heures supplémentaires.
            Add(accounts.GetValueOrDefault(AccountKey.GrossSalary), Label(AccountKey.GrossSalary), debit: result.BaseSalary);
            // Add skips zero amounts, so an employee with no seniority or overtime adds no empty
            // line.
            Add(accounts.GetValueOrDefault(AccountKey.Seniority), Label(AccountKey.Seniority), debit: result.SeniorityAmount);
            Add(accounts.GetValueOrDefault(AccountKey.Overtime), Label(AccountKey.Overtime), debit: result.OvertimeAmount);

            // Les lignes : chacune va au compte de sa rubrique, du fonds ou de l'organisme qu'elle
            // désigne — dans l'ordre du bulletin.
            foreach (var line in result.Lines)
                switch (line.Code)
                {
                    // These line codes are matched exactly and with case. A code written any other
                    // way falls through to the prefix checks, and if no prefix matches the line is
                    // dropped.
                    case "NOTICE":
                        Add(accounts.GetValueOrDefault(AccountKey.Notice), Label(AccountKey.Notice), debit: line.EmployeeAmount);
                        break;
                    case "LEAVE_PAYOUT":
                        Add(accounts.GetValueOrDefault(AccountKey.LeavePayout), Label(AccountKey.LeavePayout), debit: line.EmployeeAmount);
                        break;
                    case "SEVERANCE":
                    case "SEVERANCE_TAXABLE":
                        Add(accounts.GetValueOrDefault(AccountKey.Severance), Label(AccountKey.Severance), debit: line.EmployeeAmount);
                        break;
                    case "DAMAGES":
                    case "DAMAGES_TAXABLE":
                        Add(accounts.GetValueOrDefault(AccountKey.Damages), Label(AccountKey.Damages), debit: line.EmployeeAmount);
                        break;
                    // The employer share is an expense. The amount owed to the body is both shares
                    // together. For example, employee 100 and employer 200 give a debit of 200 and
                    // a credit of 300. The employee 100 is already in the gross and leaves the
                    // net.
                    case "CNSS":
                        Add(accounts.GetValueOrDefault(AccountKey.CnssEmployerCharge), Label(AccountKey.CnssEmployerCharge), debit: line.EmployerAmount);
                        Add(accounts.GetValueOrDefault(AccountKey.CnssPayable), Label(AccountKey.CnssPayable), credit: line.EmployeeAmount + line.EmployerAmount);
                        break;
                    case "AMO":
                        Add(accounts.GetValueOrDefault(AccountKey.AmoEmployerCharge), Label(AccountKey.AmoEmployerCharge), debit: line.EmployerAmount);
                        Add(accounts.GetValueOrDefault(AccountKey.AmoPayable), Label(AccountKey.AmoPayable), credit: line.EmployeeAmount + line.EmployerAmount);
                        break;
                    default:
                        // Codes that fit no case and carry neither prefix add nothing to the
                        // journal.
                        if (line.Code.StartsWith("EARNING:", StringComparison.Ordinal))
                        {
                            // The earning code is looked up after the prefix, so "EARNING:X" is
                            // looked up under "X". The lookup's case rule is the one of the
                            // dictionary passed in.
                            if (earningsByCode.TryGetValue(line.Code["EARNING:".Length..], out var earning))
                            {
                                Add(earning.AccountingAccount, earning.Label, debit: line.EmployeeAmount);
                                // Avantage en nature : il entre dans la base imposable sans être versé —
                                // sa contrepartie va au crédit.
                                if (earning.Kind == EarningKind.BenefitInKind)
                                    Add(accounts.GetValueOrDefault(AccountKey.BenefitCounterpart), Label(AccountKey.BenefitCounterpart), credit: line.EmployeeAmount);
                            }
                            else
                                // Rubrique introuvable dans les paramètres : gardée telle quelle, compte à renseigner.
                                Add(accountOverride: null, line.Label, debit: line.EmployeeAmount);
                        }
                        else if (line.Code.StartsWith("FUND:", StringComparison.Ordinal))
                        {
                            // The fund code is looked up after the "FUND:" prefix, just like
                            // earnings.
                            if (fundsByCode.TryGetValue(line.Code["FUND:".Length..], out var fund))
                            {
                                // Part salariale au crédit quand elle est retenue sur le net ; part
                                // patronale en charge et au crédit du compte de l'organisme.
                                if (fund.DeductedFromNet)
                                    Add(fund.EmployeeAccount, fund.Label + " (part salariale)", credit: line.EmployeeAmount);
                                // These two lines have the same amount, so the employer share
                                // always balances by itself.
                                Add(fund.ExpenseAccount, fund.Label + " (charge patronale)", debit: line.EmployerAmount);
                                Add(fund.EmployerAccount, fund.Label + " (part patronale)", credit: line.EmployerAmount);
                            }
                            else
                                // Fonds introuvable dans les paramètres : gardé tel quel, comptes à renseigner.
                                Add(accountOverride: null, line.Label, debit: line.EmployeeAmount + line.EmployerAmount);
                        }
                        // Lines with an unknown code are skipped without any warning.
                        break;
                }

            // Le net dû au personnel ; les avances réellement déduites ; l'impôt et la CSS de l'employé
            // — dus à l'État ; et l'arrondi du net à payer, s'il y en a un (une charge s'il est positif,
            // un revenu s'il est négatif).
            Add(accounts.GetValueOrDefault(AccountKey.NetPay), Label(AccountKey.NetPay), credit: result.NetSalary);
            // Only the advance actually deducted on the payslip is credited here.
            Add(accounts.GetValueOrDefault(AccountKey.Advance), Label(AccountKey.Advance), credit: result.Advance);
            Add(accounts.GetValueOrDefault(AccountKey.IncomeTax), Label(AccountKey.IncomeTax), credit: result.IncomeTax);
            Add(accounts.GetValueOrDefault(AccountKey.Css), Label(AccountKey.Css), credit: result.Css);
            // A positive rounding, such as 0.40, is a debit of 0.40. A negative one, such as
            // -0.40, is a credit of 0.40. Zero adds no line.
            Add(accounts.GetValueOrDefault(AccountKey.RoundingGain), Label(AccountKey.RoundingGain), debit: Math.Max(result.Rounding, 0), credit: Math.Max(-result.Rounding, 0));
        }

        // Missing accounts are reported only after every payslip is read, so each label appears
        // once.
        foreach (var label in missing)
            warnings.Add($"Le compte de « {label} » n'est pas renseigné (Paramétrage › Comptabilité, ou la fiche de l'indemnité / de l'organisme).");

        // Summed in decimal, so with no floating-point drift. Any gap that is not zero comes from
        // the data, never from the arithmetic.
        var imbalance = lines.Sum(l => l.Debit) - lines.Sum(l => l.Credit);
        if (imbalance != 0)
            warnings.Add($"Le journal n'est pas équilibré : écart de {imbalance:N2} DH entre le débit et le crédit. Ce n'est pas un arrondi : vérifiez les bulletins et les comptes avant de l'utiliser.");

        return new AccountingJournalDto(
            periodLabel,
            date,
            // Débits d'abord, puis crédits : l'ordre d'un état à double colonne.
            lines.OrderByDescending(l => l.Debit > 0)
                .ThenBy(l => l.Account, StringComparer.Ordinal)
                .ThenBy(l => l.Label, StringComparer.CurrentCultureIgnoreCase)
                .ToList(),
            warnings,
            payslips.Count);

        // Ignores a line whose debit and credit are both zero. A blank account is still written,
        // under an empty account code, and its label is noted in the warnings.
        void Add(string? accountOverride, string label, decimal debit = 0, decimal credit = 0)
        {
            if (debit == 0 && credit == 0) return;
            if (string.IsNullOrWhiteSpace(accountOverride))
                missing.Add(label); // signalé dans les avertissements : la ligne n'a pas de compte
            // An empty account code lets every unassigned line with the same label merge into one
            // line.
            string account = accountOverride ?? string.Empty;
            // Les montants de même compte et de même libellé se retrouvent sur une seule ligne.
            int i = lines.FindIndex(l => l.Account == account && l.Label == label);
            // Merging adds debit to debit and credit to credit. One line can therefore hold both
            // columns at once.
            if (i >= 0)
                lines[i] = lines[i] with
                {
                    Debit = lines[i].Debit + debit,
                    Credit = lines[i].Credit + credit,
                };
            else
                lines.Add(new AccountingLineDto(account, label, debit, credit));
        }
    }

    /// <summary>Libellé par défaut d'un rôle comptable — le nom de la clé quand il n'a pas de libellé.</summary>
    public static string Label(AccountKey key) => key switch
    {
        AccountKey.GrossSalary => "Salaires de base",
        AccountKey.Seniority => "Primes d'ancienneté",
        AccountKey.Overtime => "Heures supplémentaires",
        AccountKey.Notice => "Indemnités de préavis",
        AccountKey.LeavePayout => "Congés payés soldés",
        AccountKey.Severance => "Indemnités de licenciement",
        AccountKey.Damages => "Dommages et intérêts",
        AccountKey.CnssEmployerCharge => "Charges patronales CNSS",
        AccountKey.AmoEmployerCharge => "Charges patronales AMO",
        AccountKey.RoundingGain => "Arrondi du net à payer",
        AccountKey.NetPay => "Rémunérations dues au personnel",
        AccountKey.Advance => "Avances et prêts au personnel",
        AccountKey.CnssPayable => "CNSS à payer",
        AccountKey.AmoPayable => "AMO à payer",
        AccountKey.IncomeTax => "État, impôt sur le revenu (IR)",
        AccountKey.Css => "Contribution sociale de solidarité (CSS)",
        AccountKey.BenefitCounterpart => "Contrepartie des avantages en nature",
        _ => key.ToString(),
    };
}
