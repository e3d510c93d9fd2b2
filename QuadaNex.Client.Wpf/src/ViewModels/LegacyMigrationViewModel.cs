/*
 * Lists the companies found in a Smart-paie SQL Server database, lets the user uncheck some, then
 * turns each checked company into a new company file by calling the client services one step at a
 * time. ListAsync fills Companies from SmartPaieReader. MigrateAsync asks Confirm, reads each
 * company's LegacyData and passes it to TakeOverAsync. TakeOverAsync creates the file, then
 * municipalities, company identity, profiles, earnings, funds, employees, exercices, leave
 * openings, payslips, absences, loans and home loans, in that order, because later steps look up
 * what earlier ones created. Each step writes its counts to Report through Line, and IsBusy blocks
 * both commands while work runs.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Views.Dialogs;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Infrastructure.Legacy;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Reprise de sociétés de l'ancienne base Smart-paie (lue seulement) : les sociétés cochées
/// deviennent chacune un nouveau dossier, repris dans l'ordre où les données en dépendent, chaque
/// étape passant par les services du client et donc par les règles de l'application.
/// </summary>
public sealed class LegacyMigrationViewModel : ObservableBase
{
    private readonly IWorkspaceService _workspace;
    private readonly IParametersService _parameters;
    private readonly IEmployeeService _employees;
    private readonly IExerciceService _exercices;
    private readonly IPayslipService _payslips;
    private readonly IAbsenceService _absences;
    private readonly ILoanService _loans;
    private readonly IHomeLoanService _homeLoans;

    private string _connectionString = string.Empty;
    private bool _anonymize;
    private bool _isBusy;
    private string? _message;

    public LegacyMigrationViewModel(
        IWorkspaceService workspace,
        IParametersService parameters,
        IEmployeeService employees,
        IExerciceService exercices,
        IPayslipService payslips,
        IAbsenceService absences,
        ILoanService loans,
        IHomeLoanService homeLoans)
    {
        _workspace = workspace;
        _parameters = parameters;
        _employees = employees;
        _exercices = exercices;
        _payslips = payslips;
        _absences = absences;
        _loans = loans;
        _homeLoans = homeLoans;

        // CanExecute reads _isBusy and the checked companies; WPF re-evaluates it only when asked,
        // which is why the IsBusy setter calls InvalidateRequerySuggested.
        ListCommand = new RelayCommand(async _ => await ListAsync(),
            _ => !_isBusy && !string.IsNullOrWhiteSpace(ConnectionString));
        MigrateCommand = new RelayCommand(async _ => await MigrateAsync(),
            _ => !_isBusy && Companies.Any(c => c.IsSelected));
    }

    /// <summary>Confirmation avant la reprise ; absente, rien n'est repris.</summary>
    public Func<string, string, bool>? Confirm { get; set; }

    public string Title => "Reprise des données de Smart-paie";

    /// <summary>Chaîne de connexion à la base SQL Server de Smart-paie.</summary>
    public string ConnectionString
    {
        get => _connectionString;
        // A null value is stored as an empty string, so the Trim calls in ListAsync and
        // MigrateAsync never see null.
        set => Set(ref _connectionString, value ?? string.Empty);
    }

    /// <summary>Salariés repris sous des noms et identifiants fictifs (dossier de test).</summary>
    public bool Anonymize
    {
        get => _anonymize;
        set => Set(ref _anonymize, value);
    }

    /// <summary>Les sociétés de la base, cochées par défaut.</summary>
    public ObservableCollection<LegacyCompanyChoice> Companies { get; } = [];

    /// <summary>Le compte rendu : ce qui a été créé, écarté, refusé et ce qui n'est pas repris.</summary>
    public ObservableCollection<string> Report { get; } = [];

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // The commands are re-queried only when the value really changes, so both buttons turn
            // off at the start of a run and back on at its end.
            if (Set(ref _isBusy, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string? Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    public ICommand ListCommand { get; }

    public ICommand MigrateCommand { get; }

    /// <summary>
    /// Both lists are emptied before reading, so companies or a report from an earlier database
    /// never mix with the new one. After a failed read Companies stays empty, which keeps
    /// MigrateCommand disabled.
    /// </summary>
    private async Task ListAsync()
    {
        IsBusy = true;
        Message = "Lecture de la base Smart-paie…";
        Companies.Clear();
        Report.Clear();
        try
        {
            foreach (var company in await SmartPaieReader.ListCompaniesAsync(ConnectionString.Trim()))
                Companies.Add(new LegacyCompanyChoice(company));
            Message = Companies.Count == 0
                ? "Aucune société dans cette base."
                : $"{Companies.Count} société(s) trouvée(s) : décochez celles à ne pas reprendre.";
        }
        catch (Exception ex)
        {
            // GetBaseException gives the innermost error, so the user sees the underlying database
            // message rather than a wrapper's.
            Message = "La base Smart-paie n'a pas pu être lue : " + ex.GetBaseException().Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task MigrateAsync()
    {
        // This is a snapshot, so checking or unchecking boxes during the run does not change which
        // companies are processed.
        var chosen = Companies.Where(c => c.IsSelected).Select(c => c.Company).ToList();
        if (chosen.Count == 0)
            return;
        var message = $"Reprendre {chosen.Count} société(s) de Smart-paie ?\n" +
                      "Chacune devient un nouveau dossier, avec ses salariés, ses exercices, ses bulletins, " +
                      "ses absences et ses prêts. La base Smart-paie n'est que lue.";
        // A false answer also returns here, before Report is cleared, so the previous report stays
        // visible.
        if (Confirm?.Invoke(message, Title) != true)
            return;

        IsBusy = true;
        Report.Clear();
        // Lus une fois : les modifier pendant la reprise ne change pas les sociétés suivantes.
        var connectionString = ConnectionString.Trim();
        var anonymize = Anonymize;
        // Counts only the companies whose TakeOverAsync finished without throwing. For example,
        // with 3 chosen and one interrupted, the message reads "2 société(s) reprise(s) sur 3".
        var done = 0;
        try
        {
            foreach (var company in chosen)
            {
                Message = $"Reprise de « {company.Name} »…";
                // Une société en échec n'arrête pas les suivantes ; ce qui en a été repris reste.
                try
                {
                    // The whole company is read before anything is written. If ReadAsync throws,
                    // no file is created for that company.
                    await TakeOverAsync(await SmartPaieReader.ReadAsync(connectionString, company.Id), anonymize);
                    done++;
                }
                catch (Exception ex)
                {
                    Report.Add($"« {company.Name} » : reprise interrompue ({ex.GetBaseException().Message}).");
                }
            }
            Message = $"{done} société(s) reprise(s) sur {chosen.Count} : lisez le compte rendu.";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Reprend une société : chaque étape s'appuie sur ce que les précédentes ont créé.</summary>
    internal async Task TakeOverAsync(LegacyData data, bool anonymize)
    {
        // Le dossier créé devient le dossier courant : tout ce qui suit s'y rattache.
        var created = await _workspace.CreateEmptyAsync(data.Company.Name);
        // From here on, each step runs against this newly created file, which becomes the current
        // one.
        Report.Add($"« {created.Name} » : dossier {created.Code} créé.");

        // Only municipalities the data actually uses are imported, and the import is skipped when
        // there are none. A failure here is not caught, so it interrupts this company.
        var municipalities = LegacyMapping.UsedMunicipalities(data);
        if (municipalities.Count > 0)
        {
            var result = await _parameters.ImportMunicipalitiesAsync(new ImportMunicipalitiesCommand(
                [.. municipalities.Select(m => new MunicipalityImportRow(m.CityName!, m.Code!, m.Name!))]));
            Line("Communes", result.MunicipalitiesAdded, result.Skipped, []);
        }

        // L'identité de la société, une fois ses communes connues.
        try
        {
            // Unlike most steps, a failure here is only reported. The file already exists, and the
            // steps below still run.
            await UpdateCompanyAsync(created, data);
        }
        catch (Exception ex)
        {
            Line("Fiche société", 0, 0, [ex.GetBaseException().Message]);
        }

        // Existing profile names go to the mapping, which leaves out duplicates. The skipped count
        // is the source count minus the mapped count: 10 legacy profiles with 8 mapped report 2
        // écarté(s). A null source list counts as 0.
        var profileNames = (await _parameters.GetProfilesAsync()).Select(p => p.Name);
        var profiles = LegacyMapping.ToProfiles(data, profileNames);
        await SaveEachAsync("Profils", profiles, (data.Profiles?.Count ?? 0) - profiles.Count,
            p => p.Name, p => _parameters.SaveProfileAsync(p));

        var earningList = await _parameters.GetEarningsAsync();
        // Both existing codes and existing labels are passed, so a legacy earning that clashes
        // with either can be left out.
        var earnings = LegacyMapping.ToEarnings(data, earningList.Select(e => e.Code), earningList.Select(e => e.Label));
        await SaveEachAsync("Rubriques de gains", earnings, (data.Earnings?.Count ?? 0) - earnings.Count,
            e => e.Label, e => _parameters.SaveEarningAsync(e));

        var fundList = await _parameters.GetFundsAsync();
        var funds = LegacyMapping.ToFunds(data, fundList.Select(f => f.Code), fundList.Select(f => f.Label));
        await SaveEachAsync("Organismes", funds, (data.Funds?.Count ?? 0) - funds.Count,
            f => f.Label, f => _parameters.SaveFundAsync(f));

        var employeeRows = LegacyMapping.ToEmployeeRows(data, anonymize);
        if (employeeRows.Count > 0)
        {
            // Employees go in one batch call; that service reports its own failures and remarks,
            // and nothing is counted as skipped here.
            var result = await _employees.ImportAsync(employeeRows);
            Line("Salariés", result.Created, 0, result.Failures, result.Remarks);
        }

        // Dans l'ordre des dates : chaque nouvel exercice clôture le précédent, le dernier reste ouvert.
        var exercices = (data.Exercices ?? []).OrderBy(e => e.StartDate).ToList();
        // CloseCurrent is true for every creation, so creating them in date order closes each
        // exercice in turn and leaves only the latest one open.
        await SaveEachAsync("Exercices", exercices, 0,
            e => Exercice.DefaultLabel(e.StartDate, e.EndDate),
            e => _exercices.CreateAsync(new CreateExerciceCommand(
                Exercice.DefaultLabel(e.StartDate, e.EndDate), e.StartDate.Date, e.EndDate.Date, CloseCurrent: true)));

        // Les soldes d'ouverture sont ceux du premier exercice repris.
        IReadOnlyList<LegacyLeaveOpeningRow> openings = exercices.Count == 0 ? [] : LegacyMapping.ToLeaveOpenings(data, exercices[0].StartDate);
        // The left-out count is reported even when nothing is applied. With no exercices, no
        // openings are mapped, so every legacy opening shows as écarté.
        var openingsLeftOut = (data.LeaveOpenings?.Count ?? 0) - openings.Count;
        if (openings.Count > 0)
        {
            var result = await _employees.ImportLeaveOpeningsAsync(openings);
            Line("Soldes de congé d'ouverture", result.Applied, openingsLeftOut, result.Failures);
        }
        else
        {
            Line("Soldes de congé d'ouverture", 0, openingsLeftOut, []);
        }

        var payslipRows = LegacyMapping.ToPayslipRows(data);
        if (payslipRows.Count > 0)
        {
            var result = await _payslips.ImportLegacyAsync(payslipRows);
            // The label names the number of drafts only when there is at least one.
            Line(result.Drafts > 0 ? $"Bulletins (dont {result.Drafts} en brouillon)" : "Bulletins",
                result.Created, result.Skipped, result.Failures, result.Remarks);
        }

        // Absences et prêts désignent le salarié par son matricule.
        var staff = (await _employees.GetEmployeesAsync())
            .GroupBy(e => e.Number.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);
        // Matricules are trimmed and compared case-insensitively. Grouping first keeps the first
        // employee for a duplicated number, so ToDictionary cannot hit a duplicate key. An unknown
        // number throws inside the save lambda, and SaveEachAsync records that item as failed
        // without stopping the step.
        Guid EmployeeId(string number) => staff.TryGetValue(number.Trim(), out var id)
            ? id
            : throw new InvalidOperationException("salarié introuvable.");

        var absences = LegacyMapping.ToAbsences(data);
        await SaveEachAsync("Absences", absences.Items, absences.Skipped,
            a => $"{a.EmployeeNumber} du {a.StartDate:dd/MM/yyyy}",
            a => _absences.SaveAsync(new SaveAbsenceCommand(
                null, EmployeeId(a.EmployeeNumber), a.Type, a.StartDate, a.EndDate, a.Half, a.Note)));

        // L'échéancier repris commence à l'exercice resté ouvert, celui où la paie se poursuit.
        var firstInstalment = exercices.Count == 0
            ? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)
            : exercices[^1].StartDate.Date;
        // With no exercices, instalments start on the first day of the current month. Otherwise
        // they start on the start date of the last, still open, exercice.
        var loans = LegacyMapping.ToLoans(data, firstInstalment);
        await SaveEachAsync("Prêts", loans.Items, loans.Skipped,
            l => $"{l.EmployeeNumber} de {l.Amount:N2} DH",
            l => _loans.SaveAsync(new SaveLoanCommand(
                null, EmployeeId(l.EmployeeNumber), l.Type, l.EncodedOn, l.Amount, l.InstalmentCount,
                l.FirstInstalmentDate, l.AutomaticInstalment, l.Note ?? string.Empty)));

        var homeLoans = LegacyMapping.ToHomeLoans(data);
        await SaveEachAsync("Prêts logement", homeLoans.Items, homeLoans.Skipped,
            h => $"{h.EmployeeNumber} de {h.Amount:N2} DH",
            h => _homeLoans.SaveAsync(new SaveHomeLoanCommand(
                null, EmployeeId(h.EmployeeNumber), h.Type, h.Amount, h.AnnualRate, h.InstalmentCount,
                h.FirstInstalment, null, h.Note)));

        // These lines list data the mapping does not carry over, after every step has been
        // reported.
        foreach (var note in LegacyMapping.NotTakenOver(data))
            Report.Add("   Non repris : " + note);
    }

    /// <summary>Forme juridique, identifiants, coordonnées et adresse du siège de la société reprise.</summary>
    private async Task UpdateCompanyAsync(CompanyDto created, LegacyData data)
    {
        var source = data.Company;
        // The id stays null when no reference municipality has a matching code, compared after
        // trimming and ignoring case.
        Guid? municipalityId = null;
        var city = string.Empty;
        if (LegacyMapping.CompanyMunicipality(data) is { } municipality)
        {
            var items = await _parameters.GetReferenceItemsAsync(ReferenceKind.Municipality);
            municipalityId = items.FirstOrDefault(i =>
                string.Equals(i.Code, municipality.Code?.Trim(), StringComparison.OrdinalIgnoreCase))?.Id;
            // The city name comes from the legacy municipality even when its id was not found.
            city = municipality.CityName?.Trim() ?? string.Empty;
        }
        // No address is sent only when both address lines are blank and no municipality id was
        // found. Otherwise a head-office address is built with the label "Siège" and the country
        // "Maroc".
        var address = string.IsNullOrWhiteSpace(source.AddressLine1) && string.IsNullOrWhiteSpace(source.AddressLine2) && municipalityId is null
            ? null
            : new Address(Guid.NewGuid(), "Siège", source.AddressLine1?.Trim() ?? string.Empty, NullIfEmpty(source.AddressLine2),
                city, NullIfEmpty(source.Zip), "Maroc", AddressType.HeadOffice, municipalityId);

        // The name and bank account are taken from the file just created, so they are kept as
        // created.
        await _workspace.UpdateCurrentAsync(new UpdateCompanyCommand(
            created.Id,
            created.Name,
            LegacyMapping.LegalStatus(source.LegalStatusId),
            NullIfEmpty(source.Ice),
            NullIfEmpty(source.TradeRegister),
            NullIfEmpty(source.TaxIdentifier),
            NullIfEmpty(source.Patent),
            NullIfEmpty(source.Cnss),
            null,
            created.BankAccount!,
            NullIfEmpty(source.Mobile),
            NullIfEmpty(source.Phone),
            NullIfEmpty(source.Fax),
            NullIfEmpty(source.Email),
            null,
            address!));
    }

    /// <summary>Enregistre chaque élément ; un refus est noté et n'arrête pas les suivants.</summary>
    private async Task SaveEachAsync<T>(string step, IReadOnlyList<T> items, int skipped, Func<T, string> label, Func<T, Task> save)
    {
        // For example, with 5 items of which one throws, this reports 4 repris and 1 en échec,
        // plus the given skipped count.
        var created = 0;
        var failures = new List<string>();
        foreach (var item in items)
        {
            try
            {
                await save(item);
                created++;
            }
            catch (Exception ex)
            {
                // Each failure is prefixed with the item's label, so the report says which legacy
                // record was refused.
                failures.Add($"{label(item)} : {ex.GetBaseException().Message}");
            }
        }
        Line(step, created, skipped, failures);
    }

    /// <summary>Une ligne du compte rendu par étape, suivie du détail des refus et des remarques.</summary>
    private void Line(string step, int created, int skipped, IReadOnlyList<string> failures, IReadOnlyList<string>? remarks = null)
    {
        // Une étape sans rien dans la base d'origine n'est pas mentionnée.
        if (created == 0 && skipped == 0 && failures.Count == 0)
            return;
        // For example: "   Profils : 8 repris, 2 écarté(s), 0 en échec."
        Report.Add($"   {step} : {created} repris, {skipped} écarté(s), {failures.Count} en échec.");
        foreach (var failure in failures)
            Report.Add("      Échec : " + failure);
        // A null remarks list adds nothing.
        foreach (var remark in remarks ?? Array.Empty<string>())
            Report.Add("      Remarque : " + remark);
    }

    /// <summary>
    /// A whitespace-only value becomes null; any other value is returned trimmed, so " 0522 "
    /// becomes "0522".
    /// </summary>
    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
