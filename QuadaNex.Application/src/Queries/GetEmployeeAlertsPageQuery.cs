using QuadaNex.Application.Alerts;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Boîte à actions RH paginée. Mêmes alertes que
/// <see cref="GetEmployeeAlertsQuery"/> (calculées par
/// <see cref="EmployeeAlertsSupport"/>), filtrées par type et par texte
/// (chaque mot cherché dans l'objet ou le message), puis découpées en page.
/// </summary>
public sealed record GetEmployeeAlertsPageQuery(
    EmployeeAlertKind? Kind = null,
    string? Text = null,
    int Skip = 0,
    int Take = 50,
    DateTime? Today = null) : IQuery<EmployeeAlertPageDto>;

/// <summary>
/// Calcule la boîte à actions filtrée, les comptes par type de la boîte
/// entière, et découpe la page demandée.
/// </summary>
public sealed class GetEmployeeAlertsPageQueryHandler
    : IHandler<GetEmployeeAlertsPageQuery, EmployeeAlertPageDto>
{
    /// <summary>Taille maximale d'une page (on ne télécharge pas la boîte entière).</summary>
    public const int MaxPageSize = 200;

    private readonly IEmployeeRepository _employees;
    private readonly IAbsenceRepository _absences;
    private readonly ILegalParametersRepository _legal;
    private readonly ICompanyRepository _companies;
    private readonly ICompanyScopeProvider _companyScope;

    /// <summary>Construit le handler.</summary>
    public GetEmployeeAlertsPageQueryHandler(
        IEmployeeRepository employees, IAbsenceRepository absences,
        ILegalParametersRepository legal, ICompanyRepository companies,
        ICompanyScopeProvider companyScope)
    {
        _employees = employees;
        _absences = absences;
        _legal = legal;
        _companies = companies;
        _companyScope = companyScope;
    }

    /// <inheritdoc/>
    public async Task<EmployeeAlertPageDto> HandleAsync(GetEmployeeAlertsPageQuery query, CancellationToken cancellationToken = default)
    {
        var all = await EmployeeAlertsSupport.ComputeAsync(
            query.Today, _employees, _absences, _legal, _companies, _companyScope, cancellationToken);
        // Empty or blank text yields no words, and All over no words is true, so nothing is
        // filtered out by text.
        var words = (query.Text ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Every word must appear in the subject or the message, in any order; the sort puts the
        // highest level first, then kind, then subject.
        var filtered = all
            .Where(a => query.Kind is null || a.Kind == query.Kind)
            .Where(a => words.All(w => a.Subject.Contains(w, StringComparison.CurrentCultureIgnoreCase)
                || a.Message.Contains(w, StringComparison.CurrentCultureIgnoreCase)))
            .OrderByDescending(a => a.Level)
            .ThenBy(a => a.Kind)
            .ThenBy(a => a.Subject, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        // Counts come from the unfiltered alerts, so the per-kind totals stay the same whatever
        // filter is applied.
        var counts = all
            .GroupBy(a => a.Kind)
            .OrderBy(g => g.Key)
            .Select(g => new EmployeeAlertCountDto(g.Key, g.Count()))
            .ToList();

        return new EmployeeAlertPageDto(
            [.. filtered.Skip(Math.Max(0, query.Skip)).Take(Math.Clamp(query.Take, 1, MaxPageSize))],
            filtered.Count,
            counts,
            all.Count);
    }
}
