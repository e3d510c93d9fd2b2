/*
 * Shows a payroll dashboard for one chosen fiscal year. Construction starts loading the list of
 * exercices and selects the open one, or else the newest. Selecting it fetches a
 * PayrollDashboardDto through the payslip service. Each load takes a version number, and only the
 * latest load may store its result, report an error or clear IsLoading. Redraw rebuilds the KPI
 * tiles, four monthly charts, the cost breakdown and the per-service rows from the cached
 * _dashboard, replacing the arrays and raising change notifications. Toggling Compare redraws from
 * that cache without fetching again.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels.DashboardCharts;

/// <summary>
/// Tableau de bord des salaires de l'exercice, construit à partir des bulletins validés. Chaque wiget du
/// tableau de bord standard a son titre et son sous-titre, pour que l'on sache sur quoi porte le graphique.
/// </summary>
public sealed class DashboardChartsViewModel : ObservableBase
{
    private readonly IExerciceService _exercices;
    private readonly IPayslipService _payslips;

    private PayrollDashboardDto? _dashboard;
    /// <summary>
    /// Incremented by every LoadAsync call. A load keeps the value it took and writes state only
    /// while that value still matches, so results from older overlapping loads are dropped.
    /// </summary>
    private int _loadVersion;

    public DashboardChartsViewModel(IExerciceService exercices, IPayslipService payslips)
    {
        _exercices = exercices;
        _payslips = payslips;

        // CanExecute is false while IsLoading is true. The command stays disabled during a fetch
        // because the IsLoading setter makes WPF re-query CanExecute.
        RefreshCommand = new RelayCommand(async _ => await LoadAsync(), _ => !IsLoading);

        // Not awaited. InitializeAsync catches its own exceptions and reports them through
        // ErrorMessage, so the constructor returns before the exercices arrive.
        _ = InitializeAsync();
    }

    /// <summary>Libellé du menu dans la barre d'outils.</summary>
    public string Caption => "États";

    /// <summary>Titre affiché sur l'écran lui-même.</summary>
    public string Title => "Tableau de bord";

    public ICommand RefreshCommand { get; }

    /// <summary>Exercice analysé. Choisir un autre exercice recharge l'ensemble du tableau de bord.</summary>
    public ExerciceDto? Exercice
    {
        get => _exercice;
        set
        {
            // Set returns true only when the value actually changes. Reselecting the same exercice
            // does not reload, and neither does clearing it to null; in that case the previous
            // board stays displayed.
            if (Set(ref _exercice, value) && value is not null)
                _ = LoadAsync();
        }
    }
    private ExerciceDto? _exercice;

    /// <summary>
    /// Compare l'exercice au même exercice de l'année précédente.
    /// </summary>
    public bool Compare
    {
        get => _compare;
        set
        {
            if (!Set(ref _compare, value))
                return;
            // Compare affects drawing only. Redraw reuses the cached dashboard and does nothing
            // before the first successful load.
            Redraw();
        }
    }
    private bool _compare = true;

    /// <summary>Exercices proposés dans le menu de choix afin d'analyser les précédents.</summary>
    public ObservableCollection<ExerciceDto> Exercices { get; } = [];

    /// <summary>Bandeau des totaux et de leur variation.</summary>
    public ObservableCollection<DashboardKpi> Kpis { get; } = [];

    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            if (!Set(ref _isLoading, value))
                return;
            // Without this, WPF would not re-evaluate RefreshCommand's CanExecute when loading
            // starts or ends.
            CommandManager.InvalidateRequerySuggested();
        }
    }
    private bool _isLoading;

    public string? ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            Set(ref _errorMessage, value);
            // HasError is computed from ErrorMessage, so its notification is raised here
            // explicitly, even when the value did not change.
            OnPropertyChanged(nameof(HasError));
        }
    }
    private string? _errorMessage;

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    /// <summary>Aucun bulletin n'est encore validé pour l'exercice.</summary>
    public bool HasNoData => _dashboard?.ComparedMonths == 0;

    /// <summary>Indication du périmètre réellement étudié, mois pour mois l'un contre l'autre.</summary>
    public string PeriodLabel
    {
        get
        {
            if (_dashboard is not { } board)
                return string.Empty;

            // For example, 3 validated months out of a 12-month exercice gives "3 mois validé(s)
            // sur 12".
            var period = $"{board.ComparedMonths} mois validé(s) sur {board.Months.Count}";
            // The comparison suffix appears only when Compare is on and the dashboard has a
            // previous exercice.
            var previous = Compare && board.PreviousExercice is { } prev
                ? $" · comparés aux mêmes mois de « {prev.Label} »"
                : string.Empty;
            return period + previous;
        }
    }

    // Les séries du graphique et ses axes sont lus une fois par trait. Les changer en place
    // (`cartesian.Series = ...`) ne redessinerait pas le graphique : il faut les recréer.
    public ISeries[] CostSeries { get; private set; } = [];
    /// <summary>
    /// Placeholder axes with no labels and a null value source, so chart bindings have valid arrays
    /// before the first load replaces them.
    /// </summary>
    public Axis[] MonthAxes { get; private set; } = [DashboardChartStyle.CategoryAxis([])];
    public Axis[] CostAxes { get; private set; } = [DashboardChartStyle.ValueAxis(null, 0)];

    public ISeries[] NetSeries { get; private set; } = [];
    public Axis[] NetMonthAxes { get; private set; } = [DashboardChartStyle.CategoryAxis([])];
    public Axis[] NetAxes { get; private set; } = [DashboardChartStyle.ValueAxis(null, 0)];

    public ISeries[] BreakdownSeries { get; private set; } = [];
    /// <summary>
    /// Uses the same EmployerCost &gt; 0 test that DrawBreakdown uses to decide whether any slices
    /// are drawn.
    /// </summary>
    public string BreakdownSubtitle => _dashboard is { Current.EmployerCost: > 0 } board
        ? "Coût employeur de " + Amount(board.Current.EmployerCost) + " sur les mois validés"
        : "Aucun bulletin validé";

    public ISeries[] SocialSeries { get; private set; } = [];
    public Axis[] SocialMonthAxes { get; private set; } = [DashboardChartStyle.CategoryAxis([])];
    public Axis[] SocialAxes { get; private set; } = [DashboardChartStyle.ValueAxis(null, 0)];

    public ISeries[] HeadcountSeries { get; private set; } = [];
    public Axis[] HeadcountMonthAxes { get; private set; } = [DashboardChartStyle.CategoryAxis([])];
    public Axis[] HeadcountAxes { get; private set; } = [DashboardChartStyle.ValueAxis(null, 0)];

    public ISeries[] ServiceSeries { get; private set; } = [];
    public Axis[] ServiceNameAxes { get; private set; } = [DashboardChartStyle.CategoryAxis([])];
    public Axis[] ServiceValueAxes { get; private set; } = [DashboardChartStyle.ValueAxis(null, 0)];
    /// <summary>
    /// Depends only on Services being non-empty. ActiveEmployees is shown as the dashboard reports
    /// it.
    /// </summary>
    public string ServicesSubtitle => _dashboard is { Services: { Count: > 0 } } board
        ? $"Salaires bruts de l'exercice, {board.ActiveEmployees} salarié(s) en activité"
        : "Aucun bulletin validé";

    private async Task InitializeAsync()
    {
        try
        {
            var exercices = await _exercices.GetExercicesAsync();
            // Sorted newest StartDate first, so the fallback below picks the most recent exercice
            // when none is open.
            foreach (var exercice in exercices.OrderByDescending(e => e.StartDate))
                Exercices.Add(exercice);

            // Assigning through the property triggers LoadAsync via its setter. Any failure from
            // that load is reported by LoadAsync rather than by the catch below.
            Exercice = Exercices.FirstOrDefault(e => e.IsOpen) ?? Exercices.FirstOrDefault();
            if (Exercice is null)
                ErrorMessage = "Aucun exercice : ouvrez-en un (Dossier › Exercices) pour voir le tableau de bord.";
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps nested exceptions, so the innermost message is shown.
            ErrorMessage = "Les exercices n'ont pas pu être chargés : " + ex.GetBaseException().Message;
        }
    }

    public async Task LoadAsync()
    {
        // A snapshot, so the id requested cannot change if another exercice is selected during the
        // await.
        var exercice = Exercice;
        if (exercice is null)
            return;

        var version = ++_loadVersion;

        IsLoading = true;
        // Clears any earlier error before fetching. This also raises HasError, so a stale error
        // banner disappears while loading.
        ErrorMessage = null;

        try
        {
            var board = await _payslips.GetPayrollDashboardAsync(exercice.Id);

            // Un exercice a pu être choisi entre-temps : son résultat, encore en cours de recalcul, ne doit
            // pas écraser celui qui s'affiche.
            if (version != _loadVersion)
                return;

            _dashboard = board;
            Redraw();
        }
        catch (Exception ex)
        {
            if (version == _loadVersion)
                ErrorMessage = "Le tableau de bord n'a pas pu être calculé : " + ex.GetBaseException().Message;
        }
        finally
        {
            // A superseded load leaves IsLoading true, because the newer load that replaced it
            // will reset it when it finishes.
            if (version == _loadVersion)
                IsLoading = false;
        }
    }

    private void Redraw()
    {
        if (_dashboard is not { } d)
            return;

        DrawKpis(d);
        DrawMonths(d);
        DrawBreakdown(d);
        DrawServices(d);

        // These properties are computed from _dashboard and Compare, so the view only rereads them
        // on these notifications.
        foreach (var property in new[] { nameof(PeriodLabel), nameof(HasNoData), nameof(BreakdownSubtitle), nameof(ServicesSubtitle) })
            OnPropertyChanged(property);
    }

    private void DrawKpis(PayrollDashboardDto d)
    {
        var current = d.Current;
        var previous = d.Previous;
        // Read once, so all six tiles use the same comparison setting.
        var compare = Compare;

        Kpis.Clear();
        // Each tile receives the formatted text, the raw current and previous values, the
        // comparison flag and a hint.
        Kpis.Add(DashboardKpi.Create("Masse salariale brute", Amount(current.Gross), current.Gross, previous.Gross, compare, "Salaires bruts des bulletins validés"));
        Kpis.Add(DashboardKpi.Create("Coût employeur", Amount(current.EmployerCost), current.EmployerCost, previous.EmployerCost, compare, "Brut + charges patronales"));
        Kpis.Add(DashboardKpi.Create("Net à payer", Amount(current.Net), current.Net, previous.Net, compare, "Versé aux salariés"));
        Kpis.Add(DashboardKpi.Create("IR retenu", Amount(current.IncomeTax), current.IncomeTax, previous.IncomeTax, compare, "À verser à l'État"));
        Kpis.Add(DashboardKpi.Create("CNSS et AMO", Amount(current.SocialContributions), current.SocialContributions, previous.SocialContributions, compare, "Parts salariale et patronale"));
        // The "0.#" format keeps at most one decimal: 12.5 shows as "12,5" in French and 12 as
        // "12".
        Kpis.Add(DashboardKpi.Create("Effectif moyen", d.AverageHeadcount.ToString("0.#", French), d.AverageHeadcount, d.PreviousAverageHeadcount, compare, "Bulletins validés par mois"));
    }

    // « Current » et « Previous » recouvrent deux questions distinctes : le présent de l'exercice et le
    // même présent l'année précédente.
    private void DrawMonths(PayrollDashboardDto d)
    {
        var months = d.Months;
        // The N-1 dashed lines are added only when comparison is on and a previous exercice
        // exists. Without one, the previous figures are not drawn.
        var compare = Compare && d.PreviousExercice is not null;
        // One label array is shared by the four monthly charts, so their columns line up month for
        // month.
        var labels = months.Select(m => MonthLabel(m.Current, d.Exercice)).ToArray();

        MonthAxes = [DashboardChartStyle.CategoryAxis(labels)];
        NetMonthAxes = [DashboardChartStyle.CategoryAxis(labels)];
        SocialMonthAxes = [DashboardChartStyle.CategoryAxis(labels)];
        HeadcountMonthAxes = [DashboardChartStyle.CategoryAxis(labels)];

        // The scale covers the previous year's employer cost even when that line is hidden. The
        // axis therefore keeps the same range when Compare is toggled.
        CostAxes = [DashboardChartStyle.ValueAxis(months.SelectMany(m => new[] { m.Current.EmployerCost, m.Current.Gross, m.Previous.EmployerCost }), 0)];
        List<ISeries> cost = [
            DashboardChartStyle.Columns("Salaire brut", months.Select(m => m.Current.Gross), DashboardChartStyle.Gross, Amount),
            DashboardChartStyle.Columns("Coût employeur", months.Select(m => m.Current.EmployerCost), DashboardChartStyle.EmployerCost, Amount)];
        if (compare)
            cost.Add(DashboardChartStyle.DashedLine("Coût employeur N-1", months.Select(m => m.Previous.EmployerCost), DashboardChartStyle.PreviousYear, Amount));
        CostSeries = [.. cost];

        NetAxes = [DashboardChartStyle.ValueAxis(months.SelectMany(m => new[] { m.Current.Net, m.Previous.Net }), 0)];
        List<ISeries> net = [DashboardChartStyle.Columns("Net à payer", months.Select(m => m.Current.Net), DashboardChartStyle.Net, Amount)];
        if (compare)
            net.Add(DashboardChartStyle.DashedLine("Net N-1", months.Select(m => m.Previous.Net), DashboardChartStyle.PreviousYear, Amount));
        NetSeries = [.. net];

        // The scale is taken from the total SocialContributions per month, while the two stacked
        // series hold the employee and employer parts.
        SocialAxes = [DashboardChartStyle.ValueAxis(months.Select(m => m.Current.SocialContributions), 0)];
        SocialSeries =
        [
            DashboardChartStyle.Stacked("Part salariale", months.Select(m => m.Current.EmployeeContributions), DashboardChartStyle.Social, Amount),
            DashboardChartStyle.Stacked("Part patronale", months.Select(m => m.Current.EmployerContributions), DashboardChartStyle.EmployerCost, Amount)
        ];

        // Payslip counts are cast to decimal to fit the decimal-based chart helpers. The tooltip
        // formatter rounds them to whole numbers.
        HeadcountAxes = [DashboardChartStyle.ValueAxis(months.SelectMany(m => new[] { (decimal)m.Current.Payslips, m.Previous.Payslips }), 0)];
        List<ISeries> headcount = [DashboardChartStyle.Columns("Bulletins validés", months.Select(m => (decimal)m.Current.Payslips), DashboardChartStyle.Gross, v => $"{v:0} salarié(s)")];
        if (compare)
            headcount.Add(DashboardChartStyle.DashedLine("N-1", months.Select(m => (decimal)m.Previous.Payslips), DashboardChartStyle.PreviousYear, v => $"{v:0} salarié(s)"));
        HeadcountSeries = [.. headcount];

        // Tous les axes et toutes les séries sont recréés : voir la déclaration des séries.
        foreach (var property in new[]
        {
            nameof(MonthAxes), nameof(NetMonthAxes), nameof(SocialMonthAxes), nameof(HeadcountMonthAxes),
            nameof(CostAxes), nameof(CostSeries), nameof(NetAxes), nameof(NetSeries),
            nameof(SocialAxes), nameof(SocialSeries), nameof(HeadcountAxes), nameof(HeadcountSeries)
        })
            OnPropertyChanged(property);
    }

    private void DrawBreakdown(PayrollDashboardDto d)
    {
        var current = d.Current;
        // Employee deductions are derived rather than read. For gross 10 000, net 7 500 and tax 1
        // 200, this gives 1 300; if net plus tax exceeds gross, it is clamped to 0.
        var employeeCharges = Math.Max(0, current.Gross - current.Net - current.IncomeTax);

        // No slices at all when employer cost is zero or negative. BreakdownSubtitle then shows
        // its empty-state text.
        BreakdownSeries = current.EmployerCost <= 0
            ? []
            : [
                DashboardChartStyle.Slice("Net à payer", current.Net, DashboardChartStyle.Net, Amount),
                DashboardChartStyle.Slice("IR retenu", current.IncomeTax, DashboardChartStyle.Tax, Amount),
                DashboardChartStyle.Slice("Cotisations et retenues salariales", employeeCharges, DashboardChartStyle.Social, Amount),
                DashboardChartStyle.Slice("Charges patronales", current.EmployerContributions, DashboardChartStyle.EmployerCost, Amount)
            ];

        OnPropertyChanged(nameof(BreakdownSeries));
    }

    private void DrawServices(PayrollDashboardDto d)
    {
        // Horizontales, dans le sens de lecture des libellés. Les huit premiers suffisent à l'analyse :
        // au-delà, le détail se consulte dans les bulletins, pas dans ce tableau de bord.
        var services = d.Services.Take(8).Reverse().ToList();

        // Names longer than 28 characters are cut to 27 characters plus an ellipsis. The labels
        // follow the reversed order of the first eight services.
        ServiceNameAxes = [DashboardChartStyle.CategoryAxis([.. services.Select(s => Shorten(s.Name, 28))])];
        // The value axis is scaled over the same eight services only, not over every service in
        // the dashboard.
        ServiceValueAxes = [DashboardChartStyle.ValueAxis(services.Select(s => s.Gross), 0.22)];
        ServiceSeries =
        [
            DashboardChartStyle.Rows("Salaires bruts", services.Select(s => s.Gross), DashboardChartStyle.Gross, Amount, v => v.ToString("N0", French))
        ];

        foreach (var property in new[] { nameof(ServiceNameAxes), nameof(ServiceValueAxes), nameof(ServiceSeries) })
            OnPropertyChanged(property);
    }

    /// <summary>
    /// Rounds to whole units with French digit grouping: 12345.6 gives "12 346 DH".
    /// </summary>
    internal static string Amount(decimal value) => value.ToString("N0", French) + " DH";

    // Un mois n'apparaît pas avec son année, sauf si l'exercice exposé chevauche deux années civiles.
    private static string MonthLabel(PayrollMonthFigures month, ExerciceDto exercice)
    {
        // Expects a month number from 1 to 12. The trailing period of the French abbreviation is
        // removed, so "janv." becomes "janv".
        var name = French.DateTimeFormat.GetAbbreviatedMonthName(month.Month).TrimEnd('.');
        // The year is appended only for an exercice spanning two calendar years. A July 2024 month
        // of a July–June exercice gives "juil 24", and the "00" format keeps 2005 as "05".
        return exercice.StartDate.Year == exercice.EndDate.Year ? name : $"{name} {month.Year % 100:00}";
    }

    /// <summary>
    /// Shorten("abcdef", 4) returns "abc…". A text no longer than the limit is returned unchanged.
    /// </summary>
    private static string Shorten(string text, int length)
        => text.Length > length ? text[..(length - 1)] + "…" : text;

    // Les montants et les mois sont toujours présentés à la française, quelle que soit la culture du poste.
    private static readonly System.Globalization.CultureInfo French = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");
}
