/*
 * Builds the monthly CNSS declaration file from the predetermined lines sent by the caller. Those
 * lines give the year and month, which select a period of the current company. The handler keeps
 * that period's validated or paid payslips and sums, per employee, paid days and CNSS bases.
 * DamancomBdsBuilder then turns the parsed header, the company CNSS number and these employee
 * lines into file lines, errors and warnings, and the text is returned only when no error remains.
 */
using QuadaNex.Application.Declarations.Damancom;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Assemble la déclaration CNSS mensuelle (format Damancom
/// « Salaires prédéterminés » — 5_BDS) : les bulletins validés de la période,
/// un employé → ses lignes (jours, assiette CNSS), à partir de la ligne
/// prédéterminée fournie. Le contenu n'est rendu, en CRLF et sous le nom
/// attendu, qu'en l'absence d'erreurs.
/// </summary>
public sealed class GetDamancomBdsQueryHandler
    : IHandler<GetDamancomBdsQuery, DamancomBdsDto>
{
    private readonly IExerciceRepository _exercices;
    private readonly IPeriodRepository _periods;
    private readonly IPayslipRepository _payslips;
    private readonly IEmployeeRepository _employees;
    private readonly ICompanyRepository _companies;
    private readonly ICompanyScopeProvider _companyScope;

    public GetDamancomBdsQueryHandler(IExerciceRepository exercices, IPeriodRepository periods,
        IPayslipRepository payslips, IEmployeeRepository employees,
        ICompanyRepository companies, ICompanyScopeProvider companyScope)
    {
        _exercices = exercices;
        _periods = periods;
        _payslips = payslips;
        _employees = employees;
        _companies = companies;
        _companyScope = companyScope;
    }

    public async Task<DamancomBdsDto> HandleAsync(GetDamancomBdsQuery query, CancellationToken cancellationToken = default)
    {
        // Parsed first because its Year and Month drive both the period lookup and the file name.
        var pre = DamancomPreestablishedParser.Parse(query.PreestablishedLines);
        var company = await _companies.GetByIdAsync(_companyScope.CurrentCompanyId, cancellationToken)
            ?? throw new DomainException("The company does not exist.");

        Period? period = null;
        // Exercices are scanned in the repository's order, and the first one holding a period of
        // that month wins; the break stops the scan there.
        foreach (var exercice in await _exercices.ListAsync(cancellationToken))
        {
            var periods = await _periods.ListByExerciceAsync(exercice.Id, cancellationToken);
            period = periods.FirstOrDefault(p => p.Year == pre.Year && p.Month == pre.Month);
            if (period is not null)
                break;
        }

        if (period is null)
            throw new DomainException($"No period {pre.Month:00}/{pre.Year} in this company: create the exercice of that month first.");

        var payslips = await _payslips.ListByPeriodAsync(period.Id, null, cancellationToken);
        // Both statuses are accepted, but a payslip must also have a computed Result, which the
        // Result! accesses below rely on.
        var slips = payslips
            .Where(p => p.Status is PayslipStatus.Validated or PayslipStatus.Paid && p.Result is not null)
            .ToList();
        // Employees are loaded in one call for the distinct ids, then indexed by Id for the
        // grouping below.
        var staff = (await _employees.ListByIdsAsync(slips.Select(p => p.EmployeeId).Distinct(), cancellationToken))
            .ToDictionary(e => e.Id);

        // An employee with several payslips in the period gets them summed: slips of 10 and 16
        // paid days give 26. Groups whose summed real CNSS base is zero are dropped afterwards.
        var lines = slips
            .GroupBy(p => p.EmployeeId)
            // Un employé introuvable, ou sans ligne CNSS, est ignoré.
            .Where(g => staff.ContainsKey(g.Key)
                && g.Any(p => p.Result!.Lines.Any(l => l.Code == "CNSS")))
            .Select(g => new DamancomEmployee(
                staff[g.Key],
                PaidDays: g.Sum(p => p.Result!.PaidDays),
                RealSalary: g.Sum(p => p.Result!.CnssBase),
                CeilingedSalary: g.Sum(p => p.Result!.CnssCeilinged)))
            .Where(l => l.RealSalary > 0)
            .ToList();

        var bds = DamancomBdsBuilder.Build(pre, company.CnssNumber!, lines);
        var errors = bds.Errors.ToList();
        // An empty period adds its own error, so no content is returned even when the builder
        // reports none.
        if (slips.Count == 0)
            errors.Add(new DeclarationErrorDto(
                "—", "Période",
                $"Aucun bulletin validé en {pre.Month:00}/{pre.Year} : validez les bulletins du mois avant de déclarer."));

        // Lines are joined with CRLF and end with one, so lines A and B give "A\r\nB\r\n". The
        // salary totals come from the employee lines, not from the builder.
        return new DamancomBdsDto(
            Content: errors.Count == 0 ? string.Join("\r\n", bds.Lines) + "\r\n" : null,
            FileName: DamancomBdsBuilder.FileName(pre),
            Period: pre.Period,
            Errors: errors,
            Warnings: bds.Warnings,
            Present: bds.Present,
            Entrants: bds.Entrants,
            RealSalary: lines.Sum(l => l.RealSalary),
            CeilingedSalary: lines.Sum(l => l.CeilingedSalary));
    }
}
