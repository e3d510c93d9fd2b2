/*
 * Turns a snapshot of staff, maternity absences, legal parameters and the company into a flat list
 * of alert records, without loading or changing any data itself. Evaluate walks the active
 * employees sorted by number and runs six checks on each in a fixed order. Each check appends at
 * most one alert to the shared list. The company's bank accounts are checked last, so the result
 * lists alerts employee by employee, then company accounts. Messages are French text with
 * French-formatted dates and amounts.
 */
using System.Globalization;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Alerts;

/// <summary>
/// The active alert rules. Dates are date-only local dates; thresholds are the constants below.
///
/// Kept pure (no repository, no side effect): the service wires it to the data, this is unit-testable.
/// </summary>
public static class EmployeeAlertRules
{
    /// <summary>
    /// Retirement alerts become Danger once this age is reached, and Warning within the notice
    /// months before it.
    /// </summary>
    public const int RetirementAge = 60;
    public const int RetirementNoticeMonths = 6;
    /// <summary>
    /// Day windows before a maternity return or an ANAPEC contract end that raise a Warning.
    /// </summary>
    public const int MaternityNoticeDays = 30;
    public const int AnapecNoticeDays = 60;
    /// <summary>
    /// Exact digit count a RIB must have once spaces, hyphens and dots are stripped.
    /// </summary>
    public const int BankAccountDigits = 24;

    /// <summary>
    /// Every date and amount in the messages uses French. The ANAPEC contracts have an end date to
    /// watch; the SMIG check applies to the salaried contracts.
    /// </summary>
    private static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-FR");
    /// <summary>
    /// Contract types whose end date is watched by AnapecEnd; MinimumWageContracts are the only
    /// types the SMIG check looks at.
    /// </summary>
    private static readonly ContractType[] AnapecContracts = [ContractType.AnapecI, ContractType.AnapecII, ContractType.AnapecIII];
    private static readonly ContractType[] MinimumWageContracts =
        [ContractType.Permanent, ContractType.Occasional, ContractType.Tahfiz, ContractType.Idmaj, ContractType.IncomeTaxExempt];

    /// <summary>
    /// today is compared as given against date values, so a time part would shift the day counts;
    /// the support caller passes a date with no time.
    /// </summary>
    public static IReadOnlyList<EmployeeAlertDto> Evaluate(
        DateTime today,
        IEnumerable<Employee> staff,
        IReadOnlyList<Absence> maternityAbsences,
        LegalContent? legal,
        Company? company)
    {
        var alerts = new List<EmployeeAlertDto>();

        // Inactive staff is out of every payroll run: no declaration left pending.
        foreach (var employee in staff
                     .Where(e => e.IsActive)
                     .OrderBy(e => e.Number, StringComparer.OrdinalIgnoreCase))
        {
            Retirement(alerts, today, employee);
            MinimumWage(alerts, today, employee, legal);
            MissingInformation(alerts, today, employee, legal);
            // Each check gets only this employee's maternity absences, filtered from the shared
            // list on every pass.
            MaternityReturn(alerts, today, employee, maternityAbsences
                .Where(a => a.EmployeeId == employee.Id).ToList());
            AnapecEnd(alerts, today, employee);
            EmployeeBankAccount(alerts, employee);
        }

        // With no company, no company account alerts are added; those alerts carry no employee id
        // and use the company name instead.
        if (company != null)
        {
            foreach (var account in company.BankAccounts)
            {
                var problem = BankAccountProblem(account.AccountNumber);
                if (problem != null)
                {
                    alerts.Add(new EmployeeAlertDto(
                        EmployeeAlertKind.BankAccount, AlertLevel.Danger, null, company.Name,
                        $"Compte « {account.Label} » ({account.BankName}) : {problem}."));
                }
            }
        }

        return alerts;
    }

    /// <summary>The 24 digits of a Moroccan RIB (spaces and separators ignored); null when the RIB is not valid.</summary>
    public static string? NormalizeBankAccount(string? number)
    {
        // Null becomes empty and fails the length test. Letters and other symbols are kept, so
        // they fail the digit test. For example, "011 780 0000012345678901 23" gives 24 digits and
        // is returned without spaces.
        var digits = new string((number ?? string.Empty)
            .Where(c => !char.IsWhiteSpace(c) && c != '-' && c != '.').ToArray());
        return digits.Length == BankAccountDigits && digits.All(char.IsAsciiDigit)
            ? digits
            : null;
    }

    /// <summary>Why a 24-digit RIB check fails, or null when the RIB looks valid.</summary>
    public static string? BankAccountProblem(string? number)
    {
        if (string.IsNullOrWhiteSpace(number))
            return "RIB manquant";
        // A RIB that normalizes has no problem; the code below only explains why normalization
        // failed.
        if (NormalizeBankAccount(number) != null)
            return null;
        // The same stripping is repeated to tell a length fault from a character fault: 23 digits
        // gives "RIB de 23 chiffres au lieu de 24", while any letter gives the invalid-characters
        // message, whatever the length.
        var digits = new string(number.Where(c => !char.IsWhiteSpace(c) && c != '-' && c != '.').ToArray());
        return digits.All(char.IsAsciiDigit)
            ? $"RIB de {digits.Length} chiffres au lieu de {BankAccountDigits}"
            : $"RIB invalide : il ne doit contenir que des chiffres ({BankAccountDigits})";
    }

    private static void Retirement(List<EmployeeAlertDto> alerts, DateTime today, Employee employee)
    {
        // Without a birth date there is no retirement alert; MissingInformation reports the gap
        // instead.
        if (employee.BirthDate is not { } birth)
            return;
        // Someone who is 59 years and 8 months old retires in about 4 months, which falls inside
        // the 6-month window, so a Warning shows the remaining days.
        var retirement = birth.Date.AddYears(RetirementAge);
        if (retirement <= today)
        {
            alerts.Add(new EmployeeAlertDto(
                EmployeeAlertKind.Retirement, AlertLevel.Danger, employee.Id, employee.FullName,
                $"A atteint l'âge de la retraite ({RetirementAge} ans) le {retirement.ToString("d", French)} : déclarez son départ ou renouvelez son contrat.",
                retirement));
        }
        else if (retirement <= today.AddMonths(RetirementNoticeMonths))
        {
            alerts.Add(new EmployeeAlertDto(
                EmployeeAlertKind.Retirement, AlertLevel.Warning, employee.Id, employee.FullName,
                $"Atteint l'âge de la retraite ({RetirementAge} ans) le {retirement.ToString("d", French)}, dans {(retirement - today).Days} jour(s).",
                retirement));
        }
    }

    private static void MinimumWage(List<EmployeeAlertDto> alerts, DateTime today, Employee employee, LegalContent? legal)
    {
        // With no SMIG in the legal content, the wage check is skipped entirely.
        if (legal?.Smig is not { } smig)
            return;
        var contract = employee.ContractOn(today);
        if (contract == null || !MinimumWageContracts.Contains(contract.Type))
            return;
        var salary = employee.SalaryOn(today)?.BaseSalary;
        // A missing or non-positive base salary is treated as not entered rather than below the
        // minimum.
        if (salary is null or <= 0)
            return;

        // For hourly contracts the base salary is read as an hourly rate. Salaried contracts are
        // compared only when paid monthly; other frequencies never raise a SMIG alert.
        if (contract.HourlyPay)
        {
            if (salary < smig.HourlyRate)
                alerts.Add(new EmployeeAlertDto(
                    EmployeeAlertKind.MinimumWage, AlertLevel.Danger, employee.Id, employee.FullName,
                    $"Taux horaire de {salary.Value.ToString("N2", French)} DH inférieur au SMIG ({smig.HourlyRate.ToString("N2", French)} DH de l'heure)."));
        }
        else if (contract.Frequency == PaymentFrequency.Monthly && salary < smig.MonthlyAmount)
        {
            alerts.Add(new EmployeeAlertDto(
                EmployeeAlertKind.MinimumWage, AlertLevel.Danger, employee.Id, employee.FullName,
                $"Salaire de base de {salary.Value.ToString("N2", French)} DH inférieur au SMIG mensuel ({smig.MonthlyAmount.ToString("N2", French)} DH)."));
        }
    }

    private static void MissingInformation(List<EmployeeAlertDto> alerts, DateTime today, Employee employee, LegalContent? legal)
    {
        // Gaps are gathered so that one Info alert lists them all, comma-separated.
        var missing = new List<string>();
        if (employee.BirthDate == null) missing.Add("date de naissance");
        if (employee.Sex == null) missing.Add("sexe");
        if (string.IsNullOrWhiteSpace(employee.NationalId) && string.IsNullOrWhiteSpace(employee.ResidencePermit))
            missing.Add("CIN ou titre de séjour");

        // When no contract covers today, the latest-starting one is used, so ended contracts still
        // decide whether a CNSS number is required.
        var contract = employee.ContractOn(today)
                       ?? employee.Contracts.OrderBy(c => c.StartDate).LastOrDefault();
        // The CNSS number is required unless the legal rule for the contract type says
        // CnssApplicable is false. It is also required when there are no legal parameters or no
        // matching rule, but not when the employee has no contract at all.
        var cnssApplies = contract != null
            && (legal == null || legal.Contracts.FirstOrDefault(r => r.Type == contract.Type)?.CnssApplicable != false);
        if (cnssApplies && string.IsNullOrWhiteSpace(employee.CnssNumber))
            missing.Add("n° CNSS");

        var address = employee.Address;
        if (address == null || string.IsNullOrWhiteSpace(address.Line1) || string.IsNullOrWhiteSpace(address.City))
            missing.Add("adresse");

        if (missing.Count > 0)
        {
            alerts.Add(new EmployeeAlertDto(
                EmployeeAlertKind.MissingInformation, AlertLevel.Info, employee.Id, employee.FullName,
                "À renseigner pour les déclarations : " + string.Join(", ", missing) + "."));
        }
    }

    private static void MaternityReturn(List<EmployeeAlertDto> alerts, DateTime today, Employee employee, IReadOnlyList<Absence> maternity)
    {
        // The ongoing leave is the earliest-starting absence that has not ended before today.
        var ongoing = maternity
            .Where(a => a.EndDate >= today)
            .OrderBy(a => a.StartDate)
            .FirstOrDefault();
        // A Warning needs the leave to start within 30 days and to end within 30 days. Return is
        // the day after the end: an end 10 days away means a return in 11 days. The early return
        // skips the Danger check below.
        if (ongoing != null && ongoing.StartDate <= today.AddDays(MaternityNoticeDays)
                            && (ongoing.EndDate - today).Days <= MaternityNoticeDays)
        {
            var returnDate = ongoing.EndDate.AddDays(1);
            alerts.Add(new EmployeeAlertDto(
                EmployeeAlertKind.MaternityReturn, AlertLevel.Warning, employee.Id, employee.FullName,
                $"Reprise après le congé de maternité le {returnDate.ToString("d", French)}, dans {(returnDate - today).Days} jour(s).",
                returnDate));
            return;
        }

        // Danger when the employee is still marked on maternity leave but no absence is ongoing.
        // The date shown is the one after the latest-ending absence, if any.
        if (employee.Situation == EmployeeSituation.Maternity && ongoing == null)
        {
            var lastEnded = maternity.OrderBy(a => a.EndDate).LastOrDefault();
            alerts.Add(new EmployeeAlertDto(
                EmployeeAlertKind.MaternityReturn, AlertLevel.Danger, employee.Id, employee.FullName,
                lastEnded != null
                    ? "Marquée en congé de maternité alors que le congé s'est terminé le " + lastEnded.EndDate.ToString("d", French) + " : remettez-la en activité."
                    : "Marquée en congé de maternité sans absence enregistrée : saisissez le congé ou remettez-la en activité.",
                lastEnded?.EndDate.AddDays(1)));
        }
    }

    private static void AnapecEnd(List<EmployeeAlertDto> alerts, DateTime today, Employee employee)
    {
        // Same contract fallback as MissingInformation, so an ANAPEC contract that has already
        // ended is still reported.
        var contract = employee.ContractOn(today)
                       ?? employee.Contracts.OrderBy(c => c.StartDate).LastOrDefault();
        if (contract == null || !AnapecContracts.Contains(contract.Type) || contract.EndDate is not { } end)
            return;

        var endDate = end.Date;
        // Ended before today gives Danger; ending today gives 0 days and a Warning.
        if (endDate < today)
        {
            alerts.Add(new EmployeeAlertDto(
                EmployeeAlertKind.AnapecContractEnd, AlertLevel.Danger, employee.Id, employee.FullName,
                $"Contrat ANAPEC terminé le {endDate.ToString("d", French)} : renouvelez-le ou déclarez la sortie.",
                end));
        }
        else if ((endDate - today).Days <= AnapecNoticeDays)
        {
            alerts.Add(new EmployeeAlertDto(
                EmployeeAlertKind.AnapecContractEnd, AlertLevel.Warning, employee.Id, employee.FullName,
                $"Le contrat ANAPEC se termine le {endDate.ToString("d", French)}, dans {(endDate - today).Days} jour(s).",
                end));
        }
    }

    private static void EmployeeBankAccount(List<EmployeeAlertDto> alerts, Employee employee)
    {
        // Only employees paid by transfer need a RIB; their problems are Warnings, while company
        // account problems are Dangers.
        if (employee.PaymentMethod != PaymentMethod.Transfer)
            return;
        var problem = BankAccountProblem(employee.BankAccount?.AccountNumber);
        if (problem != null)
        {
            alerts.Add(new EmployeeAlertDto(
                EmployeeAlertKind.BankAccount, AlertLevel.Warning, employee.Id, employee.FullName,
                $"{problem} (paiement par virement)."));
        }
    }
}
