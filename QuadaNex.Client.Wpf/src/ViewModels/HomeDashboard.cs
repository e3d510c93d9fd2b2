using System.Collections.ObjectModel;
using System.Windows.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.ViewModels.DashboardCharts;
using QuadaNex.Domain.Enums;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Tableau de bord de la paie.
/// Toutes les tuiles sont alimentées par des requêtes réelles sur les exercices,
/// les périodes et les bulletins ; un bouton Actualiser les recharge.
/// </summary>
public sealed class HomeDashboard : ObservableBase
{
    /// <summary>
    /// Every number and month name on the dashboard is formatted with this culture, whatever the
    /// machine's own culture is.
    /// </summary>
    private static readonly System.Globalization.CultureInfo French =
        System.Globalization.CultureInfo.GetCultureInfo("fr-FR");

    private readonly IServiceProvider _services;
    private bool _isLoading;
    private int _staffAlertCount;

    public HomeDashboard(IServiceProvider services)
    {
        _services = services;
        // The command can run only while IsLoading is false, so a second refresh cannot start
        // while a load is in flight.
        RefreshCommand = new RelayCommand(async _ => await LoadAsync(), _ => !IsLoading);
    }

    /// <summary>« Bonjour » la journée, « Bonsoir » après 18h (maquette).</summary>
    public string Greeting => DateTime.Now.Hour < 18 ? "Bonjour" : "Bonsoir";

    public ICommand RefreshCommand { get; }
    public ObservableCollection<DashboardAlert> Alerts { get; } = [];
    public ObservableCollection<PendingPayslip> PendingPayslips { get; } = [];

    private bool _canSeePending;

    /// <summary>
    /// Vrai si la session peut consulter les bulletins (Paie.Read). Sans cette
    /// permission, le tableau de bord masque la section « bulletins en cours » :
    /// on n'affiche pas un message « rien en cours » à un utilisateur qui n'a
    /// simplement pas le droit d'y regarder.
    /// </summary>
    public bool CanSeePendingPayslips
    {
        get => _canSeePending;
        private set => Set(ref _canSeePending, value);
    }

    private bool _hasNoPending = true;

    /// <summary>
    /// Vrai si la liste des bulletins en cours est vide : condition du message
    /// « aucun bulletin en cours. » affiché sous la liste.
    /// </summary>
    public bool HasNoPendingPayslip
    {
        get => _hasNoPending;
        private set => Set(ref _hasNoPending, value);
    }

    private string _pendingSubtitle = string.Empty;

    /// <summary>
    /// Sous-titre de la section « bulletins en cours » : la période courante, ou
    /// un libellé explicatif quand rien n'a encore été chargé.
    /// </summary>
    public string PendingSubtitle
    {
        get => _pendingSubtitle;
        private set => Set(ref _pendingSubtitle, value);
    }

    // --- Analyse de tendance (12 derniers mois validés) -----------------

    /// <summary>Masse salariale des douze derniers mois validés.</summary>
    public ISeries[] TrendSeries { get; private set; } = [];

    /// <summary>Axe des abscisses : libellés des mois (jan, févr., mars...).</summary>
    public Axis[] TrendXAxes { get; private set; } = [DashboardChartStyle.CategoryAxis([])];

    /// <summary>Axe des ordonnées : montants en DH.</summary>
    public Axis[] TrendYAxes { get; private set; } = [DashboardChartStyle.ValueAxis()];

    /// <summary>Récapitulatif affiché sous le graphique : total du coût employeur.</summary>
    public string TrendTotal { get; private set; } = string.Empty;

    /// <summary>
    /// Vrai s'il y a au moins un mois comparable ; sinon la carte reste masquée.
    /// </summary>
    public bool CanSeeTrend { get; private set; }

    /// <summary>Nombre d'alertes du personnel (tuile Alertes personnel).</summary>
    public int StaffAlertCount
    {
        get => _staffAlertCount;
        private set => Set(ref _staffAlertCount, value);
    }

    /// <summary>Pied de la tuile Alertes personnel, vide si tout va bien.</summary>
    public string StaffAlertsLink =>
        StaffAlertCount == 0 ? string.Empty : $"Voir toutes les alertes du personnel ({StaffAlertCount}) →";

    /// <summary>Vrai pendant le chargement.</summary>
    public bool IsLoading
    {
        get => _isLoading;
        private set => Set(ref _isLoading, value);
    }

    private string _periodLabel = "Mois en cours";
    public string PeriodLabel
    {
        get => _periodLabel;
        private set => Set(ref _periodLabel, value);
    }

    private string _activeEmployees = "–";
    public string ActiveEmployees
    {
        get => _activeEmployees;
        private set => Set(ref _activeEmployees, value);
    }

    private string _employeesDetail = string.Empty;
    public string EmployeesDetail
    {
        get => _employeesDetail;
        private set => Set(ref _employeesDetail, value);
    }

    private string _payslips = "–";
    public string Payslips
    {
        get => _payslips;
        private set => Set(ref _payslips, value);
    }

    private string _payslipsDetail = string.Empty;
    public string PayslipsDetail
    {
        get => _payslipsDetail;
        private set => Set(ref _payslipsDetail, value);
    }

    private string _gross = "–";
    public string Gross
    {
        get => _gross;
        private set => Set(ref _gross, value);
    }

    private string _employerCost = string.Empty;
    public string EmployerCost
    {
        get => _employerCost;
        private set => Set(ref _employerCost, value);
    }

    private string _net = "–";
    public string Net
    {
        get => _net;
        private set => Set(ref _net, value);
    }

    private string _netDetail = string.Empty;
    public string NetDetail
    {
        get => _netDetail;
        private set => Set(ref _netDetail, value);
    }

    public async Task LoadAsync(string? legalWarning = null)
    {
        IsLoading = true;
        var alerts = new List<DashboardAlert>();
        if (legalWarning != null)
        {
            alerts.Add(new DashboardAlert(DashboardAlertLevel.Warning,
                "Paramètres légaux à valider", legalWarning));
        }

        try
        {
            var staff = _services.GetRequiredService<IEmployeeService>();
            // A failure here is swallowed inside RefreshWorkStoppagesAsync, so the overview below
            // is still read.
            await RefreshWorkStoppagesAsync(staff);
            var overview = await staff.GetOverviewAsync();
            ActiveEmployees = overview.ActiveEmployees.ToString(French);
            EmployeesDetail = "Masse salariale de base : " + overview.BaseSalaryMass.ToString("N0", French) + " DH";
            var withoutSalary = overview.WithoutSalary;
            if (withoutSalary > 0)
            {
                alerts.Add(new DashboardAlert(DashboardAlertLevel.Danger,
                    $"{withoutSalary} salarié(s) sans salaire",
                    "Saisissez leur salaire de base sur leur fiche : leur bulletin ne peut pas être calculé."));
            }

            alerts.AddRange(await LoadStaffAlertsAsync());
            // The trend card's properties are written as plain auto-properties and announced
            // together at the end of LoadTrendAsync, so this call also raises their change
            // notifications.
            await LoadTrendAsync();

            var periods = await _services.GetRequiredService<IExerciceService>().GetPeriodsAsync();
            // Période affichée : la période en cours, à défaut la plus récente ouverte.
            var period = periods.FirstOrDefault(p =>
                             p.StartDate <= DateTime.Today && p.EndDate >= DateTime.Today)
                         ?? periods.LastOrDefault(p => p.IsOpen);
            if (period is null)
            {
                PeriodLabel = "Aucune période";
                Gross = Net = Payslips = "–";
                EmployerCost = NetDetail = PayslipsDetail = string.Empty;
                PendingPayslips.Clear();
                CanSeePendingPayslips = false;
                alerts.Add(new DashboardAlert(DashboardAlertLevel.Warning,
                    "Aucun exercice ouvert", "Ouvrez un exercice (Dossier › Exercices) pour créer ses périodes de paie."));
                // Returning from inside try still runs finally, which publishes the "Aucun
                // exercice ouvert" alert and clears IsLoading.
                return;
            }

            PeriodLabel = Capitalize(period.Label);
            var page = await _services.GetRequiredService<IPayslipService>()
                .GetPayslipsPageAsync(period.Id, null, null, null, 0, 1);
            var summary = page.Summary;
            // Paid bulletins count as validated too, so with 3 validated and 2 paid the detail
            // reads "5 validé(s)".
            var validated = summary.Validated + summary.Paid;
            Payslips = summary.Total.ToString(French);
            PayslipsDetail = summary.Total == 0
                ? "Aucun bulletin créé"
                : $"{validated} validé(s), {summary.Calculated} à valider";
            Gross = summary.Gross.ToString("N2", French) + " DH";
            EmployerCost = "Charges patronales : " + summary.EmployerContributions.ToString("N2", French) + " DH";
            Net = summary.Net.ToString("N2", French) + " DH";
            NetDetail = $"{summary.Paid} bulletin(s) payé(s)";
            await LoadPendingPayslipsAsync(period);

            // Can be negative if the period holds more bulletins than there are active employees;
            // only a positive value raises the alert below.
            var withoutBulletin = overview.ActiveEmployees - summary.Total;
            // An empty period gets the "à créer" alert instead of the "sans bulletin" one, so both
            // never appear for the same period.
            if (summary.Total == 0 && overview.ActiveEmployees > 0)
            {
                alerts.Add(new DashboardAlert(DashboardAlertLevel.Info,
                    "Bulletins de " + period.Label + " à créer",
                    "Bulletins de paie › « Créer les bulletins » les crée et les calcule pour tous les salariés sous contrat."));
            }
            else if (withoutBulletin > 0)
            {
                alerts.Add(new DashboardAlert(DashboardAlertLevel.Info,
                    $"{withoutBulletin} salarié(s) sans bulletin en {period.Label}",
                    "« Créer les bulletins » complète la période sans toucher aux bulletins existants."));
            }

            if (summary.Calculated > 0)
            {
                alerts.Add(new DashboardAlert(DashboardAlertLevel.Info,
                    $"{summary.Calculated} bulletin(s) à valider",
                    "Un bulletin validé est figé et compte dans les cumuls de l'année."));
            }
        }
        catch (Exception ex)
        {
            alerts.Add(new DashboardAlert(DashboardAlertLevel.Danger,
                "Le tableau de bord n'a pas pu être chargé", ex.GetBaseException().Message));
        }
        finally
        {
            // Alerts are collected in a local list and published here, in finally, so the view
            // sees a single consistent set even when the load fails part-way or returns early for
            // lack of a period.
            Alerts.Clear();
            foreach (var a in alerts)
            {
                Alerts.Add(a);
            }

            // The list is never left empty: with no warning, error or staff alert, one "Tout est à
            // jour" entry is shown instead.
            if (Alerts.Count == 0)
            {
                Alerts.Add(new DashboardAlert(DashboardAlertLevel.Info, "Tout est à jour", "Aucun point d'attention pour le moment."));
            }

            IsLoading = false;
        }
    }

    /// <summary>
    /// Rafraîchit les arrêts de travail avant de lire la synthèse du personnel.
    /// </summary>
    private static async Task RefreshWorkStoppagesAsync(IEmployeeService staff)
    {
        try
        {
            await staff.RefreshWorkStoppagesAsync();
        }
        catch (Exception)
        {
            // Données de section secondaire : la tuile principale reste lisible
            // si le rafraîchissement échoue.
        }
    }

    /// <summary>
    /// Charge les bulletins en cours (calculés non validés, puis non encore
    /// calculés) de la période affichée pour alimenter la liste du dashboard.
    /// </summary>
    private async Task LoadPendingPayslipsAsync(PeriodDto period)
    {
        try
        {
            var service = _services.GetRequiredService<IPayslipService>();
            // Deux requêtes ciblées plutôt qu'un filtre serveur sur plusieurs
            // statuts : on veut le tableau de bord simple et un seul libellé
            // de statut par ligne.
            var calculatedPage = await service.GetPayslipsPageAsync(
                period.Id, null, PayslipStatus.Calculated, null, 0, 8);
            var draftPage = await service.GetPayslipsPageAsync(
                period.Id, null, PayslipStatus.Draft, null, 0, 8);

            // Calculated bulletins come first and the list is cut to 8 in all, so drafts show only
            // if fewer than 8 bulletins are waiting for validation.
            var pending = calculatedPage.Items.Concat(draftPage.Items)
                .Take(8)
                .Select(p => new PendingPayslip(p))
                .ToList();

            PendingPayslips.Clear();
            foreach (var item in pending)
            {
                PendingPayslips.Add(item);
            }

            // The subtitle uses the servers' totals, not the listed items, so it can report more
            // bulletins than the eight shown.
            var total = calculatedPage.Total + draftPage.Total;
            PendingSubtitle = total == 0
                ? "Période " + period.Label
                : $"{total} bulletin(s) de {period.Label} · double-clic pour ouvrir";
            HasNoPendingPayslip = pending.Count == 0;
            // Set to true only after both queries succeed; an access refusal leaves the section
            // hidden.
            CanSeePendingPayslips = true;
        }
        catch (AccessDeniedException)
        {
            // La requête est refusée sans la permission Paie.Read : la section
            // disparaît entièrement, plutôt que d'afficher un « rien en cours »
            // trompeur.
            PendingPayslips.Clear();
            CanSeePendingPayslips = false;
        }
    }

    /// <summary>
    /// Regroupe les alertes du personnel par type : une tuile par anomalie, avec
    /// le détail salarié par salarié en pied. Niveau le plus élevé du groupe.
    /// </summary>
    private async Task<IEnumerable<DashboardAlert>> LoadStaffAlertsAsync()
    {
        try
        {
            var alerts = await _services.GetRequiredService<IEmployeeService>().GetAlertsAsync();
            // StaffAlertsLink is computed from StaffAlertCount, so its change has to be raised by
            // hand.
            StaffAlertCount = alerts.Count;
            OnPropertyChanged(nameof(StaffAlertsLink));
            return alerts
                .GroupBy(a => a.Kind)
                .OrderBy(g => g.Key)
                .Select(group =>
                {
                    var count = group.Count();
                    // Max works on the enum's numeric order, so the group takes the level of its
                    // most serious member; any level other than Danger or Warning maps to Info.
                    var level = group.Select(a => a.Level).Max() switch
                    {
                        AlertLevel.Danger => DashboardAlertLevel.Danger,
                        AlertLevel.Warning => DashboardAlertLevel.Warning,
                        _ => DashboardAlertLevel.Info,
                    };
                    // At most six lines, most serious first; with 9 alerts in a group the seventh
                    // line reads "… et 3 autre(s)".
                    var details = group.OrderByDescending(a => a.Level).Take(6)
                        .Select(a => $"{a.Subject} : {a.Message}").ToList();
                    if (count > details.Count)
                    {
                        details.Add($"… et {count - details.Count} autre(s)");
                    }

                    return new DashboardAlert(level, StaffAlertTitle(group.Key, count), string.Join(Environment.NewLine, details));
                })
                .ToList();
        }
        catch (AccessDeniedException)
        {
            // Without the permission the staff alerts are simply left out and StaffAlertCount
            // keeps its previous value.
            return [];
        }
    }

    /// <summary>
    /// Any kind not listed here, including kinds added later, falls to the RIB title.
    /// </summary>
    private static string StaffAlertTitle(EmployeeAlertKind kind, int count) => kind switch
    {
        EmployeeAlertKind.Retirement => $"{count} départ(s) à la retraite (60 ans)",
        EmployeeAlertKind.MinimumWage => $"{count} salaire(s) inférieur(s) au SMIG",
        EmployeeAlertKind.MissingInformation => $"{count} fiche(s) salarié incomplète(s)",
        EmployeeAlertKind.MaternityReturn => $"{count} reprise(s) de congé de maternité",
        EmployeeAlertKind.AnapecContractEnd => $"{count} contrat(s) ANAPEC à échéance",
        _ => $"{count} RIB à corriger (24 chiffres)",
    };

    /// <summary>
    /// Analyse de tendance : masse salariale des douze derniers mois validés,
    /// affichée sous les tuiles du bas. La carte n'apparaît qu'avec au moins
    /// un mois comparable.
    /// </summary>
    private async Task LoadTrendAsync()
    {
        try
        {
            var dashboard = await _services.GetRequiredService<IPayslipService>().GetPayrollDashboardAsync();
            // The pattern is false when the dashboard is null as well as when no month is
            // comparable.
            CanSeeTrend = dashboard is { ComparedMonths: > 0 };
            if (dashboard is { ComparedMonths: > 0 })
            {
                // Only the first ComparedMonths entries are charted; the axis labels, scale and
                // columns are all built from this same list so they stay aligned.
                var months = dashboard.Months.Take(dashboard.ComparedMonths).ToList();
                TrendXAxes = [DashboardChartStyle.CategoryAxis([.. months.Select(m =>
                    French.DateTimeFormat.GetAbbreviatedMonthName(m.Current.Month).TrimEnd('.'))])];
                TrendYAxes = [DashboardChartStyle.ValueAxis(months.Select(m => m.Current.EmployerCost))];
                TrendSeries =
                [
                    DashboardChartStyle.Columns("Coût employeur", months.Select(m => m.Current.EmployerCost),
                        DashboardChartStyle.EmployerCost, v => v.ToString("N0", French) + " DH"),
                ];
                // The total comes from dashboard.Current, not from summing the charted months.
                TrendTotal = $"{dashboard.Current.EmployerCost.ToString("N0", French)} DH de coût employeur sur {dashboard.ComparedMonths} mois validé(s)";
            }
        }
        catch
        {
            // Pas de droit Paie.Read ou grille absente : la carte reste masquée.
            CanSeeTrend = false;
        }

        // These properties have no setter notification, so they are announced here, after both the
        // success and the failure paths.
        foreach (var name in new[] { nameof(TrendSeries), nameof(TrendXAxes), nameof(TrendYAxes), nameof(TrendTotal), nameof(CanSeeTrend) })
        {
            OnPropertyChanged(name);
        }
    }

    private static string Capitalize(string text)
        => text.Length == 0 ? text : char.ToUpper(text[0], French) + text[1..];
}
