using QuadaNex.Application.Declarations.Cimr;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Queries;

/// <summary>
/// L'aperçu de la déclaration CIMR d'un trimestre (PER-14) : la masse
/// salariale des bulletins émis sur le trimestre, par salarié affilié.
/// </summary>
public sealed record GetCimrDeclarationQuery(int Year, int Quarter) : IQuery<CimrDeclarationDto>;

public sealed class GetCimrDeclarationQueryHandler(
    IExerciceRepository exercices,
    IPeriodRepository periods,
    IPayslipRepository payslips,
    IEmployeeRepository employees,
    ILegalParametersRepository legal,
    ICompanyRepository companies,
    ICompanyScopeProvider companyScope)
    : IHandler<GetCimrDeclarationQuery, CimrDeclarationDto>
{
    public async Task<CimrDeclarationDto> HandleAsync(
        GetCimrDeclarationQuery query,
        CancellationToken cancellationToken = default)
    {
        // Quarter must be 1 to 4 and year 2000 to 2100 before the quarter range and file name are
        // derived from them.
        if (query.Quarter is < 1 or > 4 || query.Year is < 2000 or > 2100)
        {
            throw new DomainException("The quarter or the year of the CIMR declaration is invalid.");
        }

        var company = await companies.GetByIdAsync(companyScope.CurrentCompanyId, cancellationToken)
                      ?? throw new DomainException("The company does not exist.");
        var (start, end) = CimrDeclarationBuilder.QuarterRange(query.Year, query.Quarter);

        // La masse salariale du trimestre : les bulletins des périodes du trimestre,
        // émis ou clôturés, cumulés par salarié (salaire brut imposable).
        var salaries = new Dictionary<Guid, (decimal Salary, int PaidMonths)>();
        foreach (var exercice in await exercices.ListAsync(cancellationToken))
        {
            var periodList = await periods.ListByExerciceAsync(exercice.Id, cancellationToken);
            // Only periods lying wholly inside the quarter count; a period overlapping either
            // bound is skipped.
            foreach (var period in periodList.Where(p => p.StartDate >= start && p.EndDate <= end))
            {
                foreach (var payslip in await payslips.ListByPeriodAsync(period.Id, null, cancellationToken))
                {
                    // Payslips count only when validated or paid and carrying a computed result.
                    if (payslip.Status is QuadaNex.Domain.Enums.PayslipStatus.Validated
                        or QuadaNex.Domain.Enums.PayslipStatus.Paid
                        && payslip.Result is not null)
                    {
                        // A missing entry defaults to (0, 0), so two payslips of 8000 and 9000
                        // accumulate to (17000, 2).
                        var add = salaries.GetValueOrDefault(payslip.EmployeeId);
                        salaries[payslip.EmployeeId] = (add.Salary + payslip.Result.TaxableGross, add.PaidMonths + 1);
                    }
                }
            }
        }

        // Les salariés affiliés à la CIMR.
        var staff = (await employees.ListAsync(activeOnly: true, null, cancellationToken))
            .Where(e => e.Cimr is not null)
            .ToList();

        // Every affiliated active employee gets a line, with salary 0 and no paid months if no
        // payslip counted.
        var lines = staff
            .Select(e =>
            {
                var masse = salaries.GetValueOrDefault(e.Id);
                return new CimrEmployee(e, masse.Salary, masse.PaidMonths);
            })
            .ToList();

        // Le plafond retenu vaut trois fois le plafond mensuel applicable à la fin
        // du trimestre ; le code CIMR est l'identifiant « CIMR » de la société.
        var monthlyCeiling = (await legal.GetApplicableAsync(end, cancellationToken))?.Content.Social
            .MonthlyCeiling ?? 0m;
        // The label match ignores case; with no such identifier the code is null and goes to the
        // builder and the file name as is.
        var cimrCode = company.OtherIdentifiers
            .FirstOrDefault(i => string.Equals(i.Label, "CIMR", StringComparison.OrdinalIgnoreCase))?.Number;
        // When no legal parameters apply at the quarter's end the ceiling passed is 0; a monthly
        // ceiling of 6000 gives 18000.
        var declaration = CimrDeclarationBuilder.Build(
            cimrCode, query.Year, query.Quarter, monthlyCeiling * 3, lines);
        var errors = declaration.Errors.ToList();
        // An empty affiliate list is reported as an error so no empty file is produced.
        if (staff.Count == 0)
        {
            errors.Add(new DeclarationErrorDto(
                "—",
                "Affiliés",
                "Aucun salarié n'est affilié à la CIMR : renseignez l'affiliation CIMR sur leur fiche (catégorie, taux, date d'affiliation)."));
        }

        // File content exists only when no error remains, with CRLF line endings and a trailing
        // CRLF; the total covers affiliated employees only.
        return new CimrDeclarationDto(
            errors.Count == 0 ? string.Join("\r\n", declaration.Lines) + "\r\n" : null,
            CimrDeclarationBuilder.FileName(cimrCode, query.Year, query.Quarter),
            query.Year,
            query.Quarter,
            errors,
            declaration.Warnings,
            declaration.Employees,
            declaration.Lines.Count,
            lines.Sum(l => l.Salary));
    }
}
