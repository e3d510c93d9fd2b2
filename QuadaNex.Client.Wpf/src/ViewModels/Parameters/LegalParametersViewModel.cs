/*
 * Shows, read-only, the dated legal-figure sets that payroll periods use. LegalParametersViewModel
 * loads every set from the parameters service into Items and keeps one as Selected. Sections
 * (coloured tables, each a LegalSection) and Detail (plain text) are rebuilt from that set's
 * content each time they are read. Editing and validation go through the ShowEditor and Confirm
 * delegates, which the view supplies, and each ends with a reload that keeps the selection by Id.
 * RunAsync raises the busy flag that every command's CanExecute checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>Un bloc de figures légales, présenté en tableau avec ses couleurs.</summary>
public sealed class LegalSection(
    string title,
    string subtitle,
    string accentHex,
    string tintHex,
    IReadOnlyList<LegalFigureRow> rows,
    string? extraHeader = null)
{
    public string Title { get; } = title;
    public string Subtitle { get; } = subtitle;

    /// <summary>Couleur d'accent de l'en-tête.</summary>
    public global::System.Windows.Media.Brush Accent { get; } = Freeze(accentHex);

    /// <summary>Fond du bloc, très léger, pour le rythmer sans alourdir.</summary>
    public global::System.Windows.Media.Brush Tint { get; } = Freeze(tintHex);

    public IReadOnlyList<LegalFigureRow> Rows { get; } = rows;

    /// <summary>Nom propre d'une colonne de plus, pour les seuls blocs qui en ont besoin.</summary>
    public string? ExtraHeader { get; } = extraHeader;

    /// <summary>
    /// Both a null and an empty header hide the extra column.
    /// </summary>
    public bool HasExtraHeader => !string.IsNullOrEmpty(ExtraHeader);

    public bool HasSubtitle => !string.IsNullOrEmpty(Subtitle);

    /// <summary>
    /// Turns a colour string such as "#1D4ED8" into a solid brush. A string that ColorConverter
    /// cannot parse throws here, while the section is being built.
    /// </summary>
    private static global::System.Windows.Media.Brush Freeze(string hex)
    {
        global::System.Windows.Media.SolidColorBrush brush = new((global::System.Windows.Media.Color)global::System.Windows.Media.ColorConverter.ConvertFromString(hex));
        // Freezing makes the brush read-only, so WPF can share it across threads and skip change
        // tracking.
        brush.Freeze();
        return brush;
    }
}

/// <summary>
///     Les figures légales applicables à une période de paie, en tableau.
///     <para>Lecture seule : les modifications passent par l'éditeur de paramètres.</para>
/// </summary>
public sealed class LegalParametersViewModel : IParameterPage, INotifyPropertyChanged
{
    // Aucune commande d'ajout ni d'enregistrement générique sur cette page.
    private static readonly ICommand Never = new RelayCommand(_ => { }, _ => false);

    private readonly IParametersService _service;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Backing field for Selected. Sections, Detail, PeriodText, StatusText and every command
    /// predicate depend on it.
    /// </summary>
    private LegalParametersDto? _selected;
    /// <summary>
    /// True while RunAsync is running a load or a validation. All four command predicates return
    /// false while it is set.
    /// </summary>
    private bool _isBusy;

    public LegalParametersViewModel(
        IParametersService service,
        INotificationService notifications,
        ClientAccess access)
    {
        _service = service;
        _notifications = notifications;

        // Failures inside LoadAsync are caught and reported by RunAsync, so the async lambda does
        // not let them escape to the command.
        RefreshCommand = new RelayCommand(async _ => await LoadAsync(), _ => !_isBusy);

        // Edit and NewSet share a predicate: nothing is running, a set is selected, and the user
        // has the Modify right on the Parameters module. The access check is captured and
        // re-evaluated on each requery.
        EditCommand = new RelayCommand(_ => Edit(false),
            _ => !_isBusy && Selected is not null
                 && access.Can(SecurityModule.Parameters, AccessRight.Modify));

        NewSetCommand = new RelayCommand(_ => Edit(true),
            _ => !_isBusy && Selected is not null
                 && access.Can(SecurityModule.Parameters, AccessRight.Modify));

        // Only a Draft set can be validated, and only by a user with the Validate right.
        ValidateCommand = new RelayCommand(async _ => await ValidateAsync(),
            _ => !_isBusy
                 && Selected is { Status: ParameterStatus.Draft }
                 && access.Can(SecurityModule.Parameters, AccessRight.Validate));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// LoadAsync refills this same instance rather than replacing it, so bindings to Items stay
    /// attached.
    /// </summary>
    public ObservableCollection<LegalParametersDto> Items { get; } = [];

    // ---- IParameterPage ----
    public string Title => "Paramètres légaux";

    public string Subtitle =>
        "Les figures légales sont datées : un bulletin utilise celles qui s'appliquent à la fin de sa période. Tant qu'elles ne sont pas validées par un expert, les bulletins l'indiquent.";

    /// <summary>
    /// The page never reports pending changes and is not editable as a whole. Add and Save are
    /// bound to Never, whose CanExecute is always false.
    /// </summary>
    public bool HasChanges => false;

    public bool IsEditable => false;

    public bool ShowsAdd => false;

    public ICommand AddCommand => Never;

    public ICommand SaveCommand => Never;

    public ICommand RefreshCommand { get; }

    public ICommand ValidateCommand { get; }

    /// <summary>Modifie la feuille sélectionnée, rien d'autre.</summary>
    public ICommand EditCommand { get; }

    /// <summary>Crée une nouvelle feuille à partir de la feuille sélectionnée.</summary>
    public ICommand NewSetCommand { get; }

    /// <summary>
    /// Supplied by the view. It shows the editor and returns true when the edit was saved. If it is
    /// null or returns false, Edit stops with no notification or reload.
    /// </summary>
    public Func<LegalParametersEditorViewModel, bool>? ShowEditor { get; set; }

    /// <summary>
    /// Supplied by the view; it is called with a message and a title. If it is null or does not
    /// return true, validation is abandoned.
    /// </summary>
    public Func<string, string, bool>? Confirm { get; set; }

    public LegalParametersDto? Selected
    {
        get => _selected;
        set
        {
            // Only assigning the same instance is a no-op. A different instance passes through
            // even when its Id matches, which is what happens after each reload.
            if (ReferenceEquals(_selected, value))
            {
                return;
            }

            _selected = value;
            OnPropertyChanged();
            // These four properties are computed from Selected and have no setters of their own,
            // so their change must be raised here.
            OnPropertyChanged(nameof(Detail));
            OnPropertyChanged(nameof(Sections));
            OnPropertyChanged(nameof(PeriodText));
            OnPropertyChanged(nameof(StatusText));
            // The command predicates read Selected, so buttons are asked to re-check their enabled
            // state.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Uses the fixed pattern dd/MM/yyyy, not the culture short date that Detail uses. A set with
    /// no ValidTo is shown as open-ended with "(sans limite)".
    /// </summary>
    public string PeriodText => Selected is { } set
        ? $"Du {set.ValidFrom:dd/MM/yyyy}{(set.ValidTo is { } to ? $" au {to:dd/MM/yyyy}" : " (sans limite)")}"
        : string.Empty;

    /// <summary>
    /// Any status other than Validated, including Draft, is shown as awaiting expert validation.
    /// </summary>
    public string StatusText => Selected is { } set
        ? set.Status == ParameterStatus.Validated ? "Validé par un expert" : "À valider par un expert"
        : string.Empty;

    /// <summary>Le contenu légal de la feuille sélectionnée, présenté en tableau.</summary>
    public IReadOnlyList<LegalSection> Sections
    {
        // Builds a new list on every read, so the view sees the content of the current selection.
        // With no selection it returns an empty array.
        get
        {
            if (Selected is not { } set)
            {
                return System.Array.Empty<LegalSection>();
            }

            LegalContent content = set.Content;
            List<LegalSection> sections = [];

            List<LegalFigureRow> ir = [];
            decimal previous = 0m;
            // Bands are sorted by upper bound, and an open band (UpTo null) sorts last through
            // decimal.MaxValue. With bounds 30000, 50000 and one open band, the rows read from 0
            // to 30000, from 30000 to 50000, and beyond 50000.
            foreach (var slice in content.IncomeTaxScale.OrderBy(b => b.UpTo ?? decimal.MaxValue))
            {
                string range = slice.UpTo is { } upTo
                    ? $"de {previous:N2} à {upTo:N2}"
                    : $"au-delà de {previous:N2}";
                // The deduction goes in the third position, matching the "Somme à déduire" header
                // given to this section.
                ir.Add(new LegalFigureRow(range, $"{slice.Rate:0.##} %", $"{slice.Deduction:N2}", null));
                // Only a bounded band moves the running lower bound. An open band keeps the
                // previous value.
                previous = slice.UpTo ?? previous;
            }

            sections.Add(new LegalSection(
                "Impôt sur le revenu",
                "Barème annuel du revenu net imposable (DH)",
                "#1D4ED8",
                "#EFF6FF",
                ir,
                extraHeader: "Somme à déduire"));

            // Charges de famille et frais professionnels, regroupés dans un même bloc.
            List<LegalFigureRow> deductions =
            [
                new("Déduction par personne à charge", $"{content.FamilyDeduction.AnnualPerDependant:N2} DH / an",
                    null, $"{content.FamilyDeduction.MaxDependants} personnes à charge au plus"),
            ];
            // Rules are listed in their stored order, without sorting, unlike the tax scale.
            foreach (ProfessionalExpenseRule expenses in content.ProfessionalExpenses)
            {
                // Only the literal regime "DEFAULT" is renamed "régime général"; any other regime
                // is shown as stored.
                string regime = expenses.Regime == "DEFAULT" ? "régime général" : expenses.Regime;
                string range = expenses.UpToAnnualGross is { } upTo
                    ? $"jusqu'à {upTo:N2} de brut annuel"
                    : "au-delà";
                deductions.Add(new LegalFigureRow(
                    $"Frais professionnels ({regime})",
                    $"{expenses.Rate:0.##} %",
                    null,
                    $"{range} · plafond annuel {expenses.AnnualCap:N2} DH"));
            }

            sections.Add(new LegalSection("Déductions de l'IR", "Charges de famille et frais professionnels",
                "#4338CA", "#EEF2FF", deductions));

            // Each party's CNSS share is the sum of its short-term, long-term and job-loss rates.
            // For example, 1.5 + 2 + 0.5 gives "4 %", because "0.##" drops trailing zeros.
            SocialRates social = content.Social;
            sections.Add(new LegalSection(
                "CNSS",
                "Cotisations sociales, plafonnées",
                "#15803D",
                "#F0FDF4",
                [
                    new LegalFigureRow("Plafond mensuel", $"{social.MonthlyCeiling:N2} DH", null, null),
                    new LegalFigureRow(
                        "Part salarié", $"{social.ShortTermEmployee + social.LongTermEmployee + social.JobLossEmployee:0.##} %",
                        null, "prestations sociales + perte d'emploi"),
                    new LegalFigureRow(
                        "Part employeur", $"{social.ShortTermEmployer + social.LongTermEmployer + social.JobLossEmployer:0.##} %",
                        null, "prestations sociales + perte d'emploi"),
                    new LegalFigureRow("Allocations familiales (employeur)", $"{social.FamilyAllowances:0.##} %", null, null),
                    new LegalFigureRow("Taxe de formation professionnelle", $"{social.Training:0.##} %", null, null)
                ]));

            sections.Add(new LegalSection(
                "AMO",
                "Assurance maladie obligatoire, non plafonnée",
                "#0F766E",
                "#F0FDFA",
                [
                    new LegalFigureRow("Part salarié", $"{social.AmoEmployee:0.##} %", null, null),
                    new LegalFigureRow("Part employeur", $"{social.AmoEmployer:0.##} %", null, null),
                    new LegalFigureRow("Participation de solidarité (employeur)", $"{social.AmoSolidarity:0.##} %", null, null)
                ]));

            List<LegalFigureRow> salary = [];
            // Without a SMIG, a placeholder row says that no minimum-wage alert applies.
            if (content.Smig is { } smig)
            {
                salary.Add(new LegalFigureRow("SMIG horaire", $"{smig.HourlyRate:N2} DH", null, null));
                salary.Add(new LegalFigureRow("SMIG mensuel", $"{smig.MonthlyAmount:N2} DH",
                    null, $"sur {smig.MonthlyHours:0.##} heures par mois"));
            }
            else
            {
                salary.Add(new LegalFigureRow("SMIG", "non renseigné", null, "pas d'alerte de salaire minimum"));
            }

            // Without a CSS, no row is added at all.
            if (content.Css is { } css)
            {
                salary.Add(new LegalFigureRow("Contribution sociale de solidarité (CSS)", $"{css.Rate:0.##} %",
                    null, $"du net, à partir de {css.MonthlyNetThreshold:N2} DH par mois"));
            }

            sections.Add(new LegalSection("SMIG et CSS", "Salaire minimum et contribution de solidarité",
                "#C2410C", "#FFF7ED", salary));

            // Seniority bands are sorted by years of service, in ascending order.
            sections.Add(new LegalSection(
                "Prime d'ancienneté",
                "Taux selon les années de service",
                "#B45309",
                "#FFFBEB",
                [.. content.Seniority.OrderBy(b => b.OverYears).Select(b =>
                    new LegalFigureRow($"Plus de {b.OverYears:0.##} ans", $"{b.Rate:0.##} %", null, null))]));

            sections.Add(new LegalSection(
                "Congés payés",
                "Acquisition annuelle",
                "#BE185D",
                "#FDF2F8",
                [
                    new LegalFigureRow("Par mois de service", $"{content.Leave.DaysPerMonth:0.##} jour(s)", null, null),
                    new LegalFigureRow("Supplément par tranche de 5 ans", $"{content.Leave.BonusDaysPerFiveYears:0.##} jour(s)", null, null),
                    new LegalFigureRow("Maximum par an", $"{content.Leave.MaxDaysPerYear:0.##} jours", null, null)
                ]));

            return sections;
        }
    }

    /// <summary>Résumé lisible du contenu légal de la feuille sélectionnée.</summary>
    public string Detail
    {
        // Gives the same content as Sections, as lines joined with the platform newline. Dates
        // here use the culture short date, and an empty Source leaves a blank line. Unlike
        // Sections, it shows the regime raw, without renaming "DEFAULT".
        get
        {
            if (Selected is not { } set)
            {
                return string.Empty;
            }

            LegalContent content = set.Content;
            List<string> lines =
            [
                $"{set.Label} · du {set.ValidFrom:d}{(set.ValidTo is { } to ? $" au {to:d}" : " (sans limite)")} · " +
                Texts.Label(set.Status),
                string.IsNullOrWhiteSpace(set.Source) ? string.Empty : "Source : " + set.Source,
                string.Empty,
                "Barème de l'impôt sur le revenu (revenu net imposable annuel) :"
            ];

            decimal previous = 0m;
            // Same band ordering and running lower bound as in Sections, so a change to one should
            // be mirrored in the other.
            foreach (var slice in content.IncomeTaxScale.OrderBy(b => b.UpTo ?? decimal.MaxValue))
            {
                string range = slice.UpTo is { } upTo
                    ? $"de {previous:N2} à {upTo:N2}"
                    : $"au-delà de {previous:N2}";
                lines.Add($"   {range} : {slice.Rate:0.##} %, somme à déduire {slice.Deduction:N2}");
                previous = slice.UpTo ?? previous;
            }

            lines.Add($"Déduction par personne à charge : {content.FamilyDeduction.AnnualPerDependant:N2} DH par an, " +
                      $"{content.FamilyDeduction.MaxDependants} personnes au plus");
            foreach (var expenses in content.ProfessionalExpenses)
            {
                lines.Add($"Frais professionnels ({expenses.Regime}) : {expenses.Rate:0.##} % " +
                          $"{(expenses.UpToAnnualGross is { } upTo ? $"jusqu'à {upTo:N2} de brut annuel" : "au-delà")}, " +
                          $"plafond annuel {expenses.AnnualCap:N2}");
            }

            SocialRates social = content.Social;
            lines.Add($"CNSS : plafond mensuel {social.MonthlyCeiling:N2} · salarié " +
                      $"{social.ShortTermEmployee + social.LongTermEmployee + social.JobLossEmployee:0.##} % " +
                      $"(prestations + perte d'emploi) · employeur " +
                      $"{social.ShortTermEmployer + social.LongTermEmployer + social.JobLossEmployer:0.##} % + AF " +
                      $"{social.FamilyAllowances:0.##} % + formation {social.Training:0.##} %");
            lines.Add($"AMO : salarié {social.AmoEmployee:0.##} % · employeur {social.AmoEmployer:0.##} % + solidarité " +
                      $"{social.AmoSolidarity:0.##} % (non plafonné)");
            lines.Add(content.Smig is { } smig
                ? $"SMIG : {smig.HourlyRate:N2} DH de l'heure, soit {smig.MonthlyAmount:N2} DH par mois " +
                  $"({smig.MonthlyHours:0.##} h)"
                : "SMIG : non renseigné (pas d'alerte salaire minimum)");
            if (content.Css is { } css)
            {
                lines.Add($"CSS : {css.Rate:0.##} % du net à partir de {css.MonthlyNetThreshold:N2} par mois");
            }

            // An empty seniority list leaves "Ancienneté : " with nothing after it.
            lines.Add("Ancienneté : " + string.Join(" · ", content.Seniority
                .OrderBy(b => b.OverYears)
                .Select(b => $"> {b.OverYears:0.##} ans : {b.Rate:0.##} %")));
            lines.Add($"Congés : {content.Leave.DaysPerMonth:0.##} jour(s) par mois, " +
                      $"{content.Leave.BonusDaysPerFiveYears:0.##} jour(s) par tranche de 5 ans, " +
                      $"{content.Leave.MaxDaysPerYear:0.##} jours au plus par an");

            return string.Join(Environment.NewLine, lines);
        }
    }

    /// <summary>
    /// With isNew false the editor modifies the selected set; with isNew true it starts a new set
    /// from it. The editor receives the service's save call, so saving happens inside the editor
    /// and this method only reacts to its result.
    /// </summary>
    private void Edit(bool isNew)
    {
        if (Selected is not { } source)
        {
            return;
        }

        LegalParametersEditorViewModel editor = new(source, isNew,
            command => _service.SaveLegalParametersAsync(command));
        if (ShowEditor?.Invoke(editor) != true)
        {
            return;
        }

        _notifications.Success(isNew
            ? "Jeu de paramètres créé : à valider par un expert."
            : "Paramètres légaux enregistrés : à valider par un expert.", Title);
        // The reload is started without being awaited, so Edit returns before the list refreshes.
        // Any failure is still reported by RunAsync.
        LoadAsync();
    }

    private async Task LoadAsync()
    {
        await RunAsync(async () =>
        {
            // The Id is read before the list is refilled so that the same set can be selected
            // again afterwards.
            Guid? selected = Selected?.Id;
            var items = await _service.GetLegalParametersAsync();
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }

            // If that set is gone, the first item is selected. An empty list leaves Selected null.
            Selected = Items.FirstOrDefault(i => i.Id == selected) ?? Items.FirstOrDefault();
        }, "Les paramètres légaux n'ont pas pu être chargés");
    }

    private async Task ValidateAsync()
    {
        if (Selected is not { } set)
        {
            return;
        }

        // Validation goes ahead only after the user explicitly confirms through the view's dialog.
        if (Confirm?.Invoke(
                $"Confirmez-vous que « {set.Label} » a été vérifié par un expert-comptable ou un juriste en droit social ?", Title) != true)
        {
            return;
        }

        await RunAsync(async () =>
        {
            await _service.ValidateLegalParametersAsync(set.Id);
            _notifications.Success("Paramètres légaux validés.", Title);
        }, "La validation a échoué");
        // The reload happens after RunAsync has returned, whether validation succeeded or failed,
        // and runs its own busy cycle.
        await LoadAsync();
    }

    /// <summary>
    /// Sets the busy flag and asks the commands to re-check, so buttons disable while the action
    /// runs. Any exception becomes an error notification instead of propagating. The finally block
    /// clears the flag even when the action fails.
    /// </summary>
    private async Task RunAsync(Func<Task> action, string failure)
    {
        _isBusy = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            // Reports the innermost exception's message after the given prefix. For example, a
            // failure "La validation a échoué" with base message "X" gives "La validation a échoué
            // : X".
            _notifications.Error(failure + " : " + ex.GetBaseException().Message, Title);
        }
        finally
        {
            _isBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name when no name is passed, as in the
    /// Selected setter's first call.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
