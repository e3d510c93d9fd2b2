using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Imports a batch of employees coming from the "template + import" onboarding mode: the volume
/// being converted makes a screen-by-screen data entry impractical.
///
/// <para><b>The creation rules are the domain's</b> — every row goes through
/// <see cref="SaveEmployeeCommandHandler"/>, hence through the very same validation as a manual
/// creation.</para>
///
/// <para>One row failing does not abort the batch: it is reported, the others are kept. That is not
/// only a courtesy — a conversion of 300 rows must not lose 299 to a single bad tax ID, and the
/// safety of the whole operation depends on this report being read. Imported employees are on hold
/// unless the file gives another situation.</para>
/// </summary>
public sealed class ImportEmployeesCommandHandler(
    IEmployeeRepository employees,
    IProfileRepository profiles,
    INumberingPolicyRepository policies,
    IReferenceItemRepository references,
    ICompanyScopeProvider companyScope)
    : IHandler<ImportEmployeesCommand, ImportEmployeesResultDto>
{
    public async Task<ImportEmployeesResultDto> HandleAsync(
        ImportEmployeesCommand command, CancellationToken cancellationToken = default)
    {
        var profile = await profiles.GetDefaultAsync(cancellationToken)
            ?? throw new DomainException("No payroll profile is defined.");
        var profileList = await profiles.ListAsync(cancellationToken);
        // Loaded once; duplicate checks below run against these in-memory sets, which are then
        // grown as rows are created, so one batch is checked against both the database and itself.
        var existing = await employees.ListAsync(false, null, cancellationToken);
        var usedNumbers = existing.Select(e => e.Number).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var usedIdentities = existing
            .Select(e => e.NationalId)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var referenceItems = (await references.ListAsync(null, cancellationToken)).ToList();

        var municipalities = referenceItems.Where(i => i.Kind == ReferenceKind.Municipality).ToList();
        var cityReferences = referenceItems.Where(i => i.Kind == ReferenceKind.City)
            .ToDictionary(i => i.Id);
        var save = new SaveEmployeeCommandHandler(employees, profiles, policies, companyScope);

        var created = 0;
        var errors = new List<string>();
        var remarks = new List<string>();

        foreach (var row in command.Rows)
        {
            // Collapses the double space left when one of the names is empty.
            var who = $"Ligne {row.Line} ({row.LastName} {row.FirstName})".Replace("  ", " ");
            var number = row.Number?.Trim();
            var identity = row.NationalId?.Trim().ToUpperInvariant();
            if (string.IsNullOrWhiteSpace(row.LastName) || string.IsNullOrWhiteSpace(row.FirstName))
            { errors.Add($"Ligne {row.Line} : le nom et le prénom sont obligatoires."); continue; }
            if (row.HireDate is null)
            { errors.Add($"{who} : la date d'entrée est obligatoire."); continue; }
            // Also rejects a missing salary, since "is not > 0m" holds for null as well as for
            // zero or negative values.
            if (row.BaseSalary is not > 0m)
            { errors.Add($"{who} : le salaire de base est obligatoire."); continue; }
            if (!string.IsNullOrEmpty(number) && usedNumbers.Contains(number))
            { errors.Add($"{who} : le matricule {number} est déjà utilisé."); continue; }
            if (!string.IsNullOrEmpty(identity) && usedIdentities.Contains(identity))
            { errors.Add($"{who} : la CIN {identity} est déjà celle d'un autre salarié."); continue; }

            try
            {
                var municipality = FindMunicipality(municipalities, row.Municipality);
                if (!string.IsNullOrWhiteSpace(row.Municipality) && municipality is null)
                    remarks.Add($"{who} : la commune « {row.Municipality} » n'existe pas dans le paramétrage (Adresses › Communes), elle n'est pas renseignée.");

                // The city, as printed, is the one attached to the commune of residence; the
                // file's own column is only used when the commune gives none.
                string? city = municipality?.ParentId is { } provinceId && cityReferences.TryGetValue(provinceId, out var province)
                    ? province.Label
                    : row.City?.Trim();

                var matched = string.IsNullOrWhiteSpace(row.ProfileName)
                    ? null
                    : profileList.FirstOrDefault(p => string.Equals(p.Name, row.ProfileName.Trim(), StringComparison.CurrentCultureIgnoreCase));
                if (!string.IsNullOrWhiteSpace(row.ProfileName) && matched is null)
                    remarks.Add($"{who} : le profil « {row.ProfileName.Trim()} » n'existe pas, le profil par défaut est utilisé.");

                // The file's profile wins when its name matches one in the list,
                // case-insensitively in the current culture; otherwise the default profile loaded
                // before the loop is used. CimrFor may add its own remark before the save runs, so
                // a row that then fails in the domain can carry both a remark and an error.
                var command_ = Build(row, matched ?? profile, city, municipality?.Id, CimrFor(row, who, remarks));
                var saved = await save.HandleAsync(command_, cancellationToken);
                // Adding the saved number here catches duplicates within the same file: a later
                // row reusing a matricule already created in this batch is rejected before
                // reaching the domain. Rows without a number get the saved one, so numbering done
                // by the save is also reserved.
                usedNumbers.Add(saved.Number);

                // A departure that the domain refuses does not undo the creation; LeaveAsync turns
                // it into a remark and the row still counts as created.
                if (row.TerminationDate is not null)
                    await LeaveAsync(saved.Id, row.TerminationDate.Value, who, remarks, cancellationToken);

                // The identity is reserved only after the save and the departure succeed, so a row
                // refused by the domain leaves its CIN free for a later row of the file.
                if (!string.IsNullOrEmpty(identity)) usedIdentities.Add(identity);

                // What role is worth keeping: the things that are constantly re-typed and whose
                // spelling has to match the file exports. Doing it here removes the "create the
                // reference data first" precondition, which the import page had to explain.
                await RememberAsync(referenceItems, row.JobTitle, ReferenceKind.JobFunction, cancellationToken);
                await RememberAsync(referenceItems, row.Department, ReferenceKind.Department, cancellationToken);
                // The city remembered is the one actually used for the address, which may come
                // from the commune rather than the file's column.
                await RememberAsync(referenceItems, city, ReferenceKind.City, cancellationToken);
                // The bank name is learnt only when the row carries a RIB, since without one no
                // bank account is built and the name would be attached to nothing.
                await RememberAsync(referenceItems, row.Rib is null ? null : row.BankName, ReferenceKind.Bank, cancellationToken);

                created++;
            }
            catch (DomainException ex)
            {
                // Only domain failures are caught; any other exception stops the whole batch, and
                // rows already saved stay saved.
                errors.Add($"{who} : {ex.Message}");
            }
        }

        return new ImportEmployeesResultDto(created, errors, remarks);
    }

    /// <summary>
    /// Records the departure of the employee, for the people already gone when the file is
    /// imported. If the domain refuses the date, that is reported as a remark and the employee
    /// stays created.
    /// </summary>
    private async Task LeaveAsync(Guid employeeId, DateTime date, string who, List<string> remarks, CancellationToken cancellationToken)
    {
        try
        {
            var employee = await employees.GetByIdAsync(employeeId, cancellationToken)
                ?? throw new DomainException("The employee does not exist.");
            employee.Terminate(date, null);
            await employees.SaveAsync(employee, cancellationToken);
        }
        catch (DomainException ex)
        {
            remarks.Add($"{who} : créé, mais sa sortie du {date:dd/MM/yyyy} n'a pas pu être enregistrée ({ex.Message}).");
        }
    }

    /// <summary>Matches on the code an export might carry first, then on the designation.</summary>
    private static ReferenceItem? FindMunicipality(List<ReferenceItem> municipalities, string? text)
    {
        var key = text?.Trim();
        if (string.IsNullOrEmpty(key)) return null;
        // Code is tried before label across all communes, so a commune whose code equals another
        // one's label is picked by code. The first match wins when several share a code or label.
        return municipalities.FirstOrDefault(m => string.Equals(m.Code, key, StringComparison.OrdinalIgnoreCase))
            ?? municipalities.FirstOrDefault(m => string.Equals(m.Label, key, StringComparison.CurrentCultureIgnoreCase));
    }

    /// <summary>
    /// The CIMR affiliation brought by the file, or none when there is none — which is the normal
    /// case for a company that does not use the CIMR, and is not reported as missing information.
    /// Once any part of it is filled in, the rest becomes mandatory, because a number alone carries
    /// nothing the declaration can be built from.
    /// </summary>
    private static CimrAffiliation? CimrFor(EmployeeImportRow row, string who, List<string> remarks)
    {
        var number = row.CimrNumber?.Trim();
        // A CimrSplit of false counts as empty, so a row with only that column set is treated as
        // having no affiliation at all.
        if (string.IsNullOrEmpty(number) && row.CimrCategory is null && row.CimrRate is null
            && row.CimrAffiliationDate is null && row.CimrSplit != true)
            return null;

        string? error = null;
        if (string.IsNullOrEmpty(number)) error = "le n° CIMR est vide";
        else if (number.Length > 9 || !number.All(char.IsAsciiDigit))
            error = $"le n° CIMR doit comporter {9} chiffres au plus";
        else if (row.CimrCategory is null) error = "la catégorie CIMR est vide";
        else if (row.CimrRate is null) error = "le taux CIMR est vide";
        else if (!CimrAffiliation.AllowedRates.Contains(row.CimrRate.Value))
            error = $"le taux CIMR {row.CimrRate.Value:0.##} % n'est pas l'un de ceux que la CIMR accepte";
        else if (row.CimrAffiliationDate is { } affiliated && affiliated.Year < 1950)
            error = "la date d'affiliation CIMR est invalide";

        // An invalid affiliation does not fail the row: the employee is created without it and the
        // reason is given as a remark.
        if (error is not null)
        {
            remarks.Add(who + " : créé sans affiliation CIMR (" + error + ").");
            return null;
        }

        return new CimrAffiliation(number!, row.CimrCategory!.Value, row.CimrRate!.Value,
            (row.CimrAffiliationDate ?? row.HireDate!.Value).Date, row.CimrSplit == true);
    }

    private static SaveEmployeeCommand Build(
        EmployeeImportRow row, QuadaNex.Domain.Entities.Profile profile, string? city, Guid? municipalityId,
        CimrAffiliation? cimr)
    {
        var hired = row.HireDate!.Value.Date;
        var marital = row.MaritalStatus ?? MaritalStatus.Single;
        // Negative counts in the file are floored at zero.
        var children = Math.Max(0, row.Children ?? 0);
        // When dependants are not given, they are derived as children plus one for a married
        // spouse, e.g. married with 2 children gives 3. A given value is kept, only floored at
        // zero.
        var dependants = Math.Max(0, row.Dependants ?? (children + (marital == MaritalStatus.Married ? 1 : 0)));

        // Only the parts the file actually carries are an address: an imported employee that is
        // going to be stopped has no reason to invent one to get through the wizard.
        var address = string.IsNullOrWhiteSpace(row.AddressLine) && string.IsNullOrWhiteSpace(city) && municipalityId is null
            ? null
            : new Address(Guid.NewGuid(), "Domicile",
                row.AddressLine?.Trim() ?? string.Empty, null, city ?? string.Empty,
                row.ZipCode?.Trim(), "Maroc", AddressType.Home, municipalityId);

        // The bank name is not required: a RIB alone yields an account with an empty bank name.
        var bank = string.IsNullOrWhiteSpace(row.Rib)
            ? null
            : new BankAccount(row.BankName?.Trim() ?? string.Empty, null, row.Rib.Trim(), null, null, null);

        return new SaveEmployeeCommand(
            Id: null, Number: row.Number,
            FirstName: row.FirstName, LastName: row.LastName,
            BirthDate: row.BirthDate, Sex: row.Sex,
            Nationality: "Marocaine",
            NationalId: row.NationalId, CnssNumber: row.CnssNumber,
            PprNumber: row.PprNumber, TaxId: row.TaxId,
            ResidencePermit: row.ResidencePermit, Address: address,
            Phone: row.Phone, Email: row.Email,
            Department: row.Department, JobTitle: row.JobTitle, BankAccount: bank,
            HireDate: hired, Situation: row.Situation,
            Contracts: [new Contract(Guid.Empty, row.Contract ?? ContractType.Permanent, hired, row.ContractEndDate?.Date,
                       profile.Id, row.Frequency ?? PaymentFrequency.Monthly, "DEFAULT", null, row.HourlyPay ?? false)],
            Salaries: [new SalaryRevision(Guid.Empty, hired, row.BaseSalary!.Value, "Import")],
            Families: [new FamilySituation(Guid.Empty, hired, marital, children, dependants)],
            PaymentMethod: row.Payment,
            OtherIdentifiers: null, Cimr: cimr is null ? null : new CimrChange(cimr),
            LeaveOpening: null);
    }

    /// <summary>
    /// Adds a reference designation that is not in the settings yet, so the next import — and the
    /// employee form — can offer it instead of asking again. Blank values and labels longer than
    /// 100 characters are simply not kept; the employee is imported anyway.
    /// </summary>
    private async Task RememberAsync(List<ReferenceItem> items, string? label, ReferenceKind kind, CancellationToken cancellationToken)
    {
        var designation = label?.Trim();
        // Labels over 100 characters are dropped silently, with no remark.
        if (string.IsNullOrEmpty(designation) || designation.Length > 100) return;
        // The in-memory list is also updated below, so a label seen twice in one batch is created
        // only once.
        if (items.Any(i => i.Kind == kind && string.Equals(i.Label, designation, StringComparison.CurrentCultureIgnoreCase)))
            return;

        var item = new ReferenceItem(companyScope.CurrentCompanyId, kind, null, designation, null);
        await references.SaveAsync(item, cancellationToken);
        items.Add(item);
    }
}
