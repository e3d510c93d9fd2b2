/*
 * Drives the payroll screen for one period: it loads the periods, picks one, and fetches payslips
 * one page at a time from the payslip service, passing it the search, status, fortnight and tag
 * filters. The constructor builds the commands for creation, calculation, status changes,
 * deletion, printing, e-mailing, Excel export and import of variables. Whether each command is
 * enabled depends on whether the period is open, the caller's rights, the current selection and a
 * busy flag. Actions that change data go through RunAsync, which reports any exception as a
 * notification and then reloads the page. The view supplies its dialogs through delegate
 * properties. A version counter discards page results that arrive after a newer load has started.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Smartmill.Sdk.Wpf.Utils;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Mail;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Services.Printing;
using QuadaNex.Client.Wpf.Services.Spreadsheets;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Ecran de travail de la paie : la grille des bulletins d'une
/// période, par rythme de versement, avec le calcul et ses statuts.
/// </summary>
public sealed partial class PayslipListViewModel : ObservableBase
{
   private const string ListTitle = "Bulletins de paie";
   /// <summary>
   /// Line separator used to build the multi-line import messages; other messages join their lines
   /// with a bare '\n'.
   /// </summary>
   private static readonly string NL = Environment.NewLine;

   private readonly IPayslipService _payslips;
   private readonly IParametersService _parameters;
   private readonly IExerciceService _exercices;
   private readonly IEmployeeService _employees;
   private readonly IPrintCoordinator _prints;
   private readonly INotificationService _notifications;
   private readonly IMailService _mail;
   private readonly IMailCoordinator _mailCoordinator;
   private readonly IBusyService _busy;
   /// <summary>
   /// Opens the card of a payslip. The second argument is a callback, and OpenCommand passes
   /// Refresh so the list can be reloaded from the card.
   /// </summary>
   private readonly Action<PayslipSummaryDto, Action> _openCard;
   /// <summary>
   /// Backing field of Period. Its setter raises change notifications, resets paging and starts a
   /// reload, so assign through the property rather than the field.
   /// </summary>
   private PeriodDto? _period;
   /// <summary>
   /// Zero-based page number. Every filter and period change resets it to 0, and LoadPayslipsAsync
   /// may pull it back to the last page after a load.
   /// </summary>
   private int _pageIndex;
   /// <summary>
   /// Number of payslips that match the current filters, taken from the last page result. PageCount
   /// and CountLabel are derived from it.
   /// </summary>
   private int _total;
   /// <summary>
   /// Totals and per-status counts for the period, from the last page result. Many CanExecute
   /// checks read them, such as Draft + Calculated for recalculation and WithResult for the
   /// statements.
   /// </summary>
   private PayslipPeriodSummaryDto _summary = PayslipPeriodSummaryDto.Empty;
   private PayslipSummaryDto? _selected;
   private bool _isLoading;
   /// <summary>
   /// Incremented at the start of each load. A load whose captured number no longer matches has
   /// been overtaken and drops its results without touching Items or IsLoading.
   /// </summary>
   private int _loadVersion;
   /// <summary>
   /// Set while RunAsync or EmailAllAsync is running. Together with the shared busy service it
   /// makes Blocked true, which disables most commands.
   /// </summary>
   private bool _isBusy;
   /// <summary>
   /// Task of the first period load, started in the constructor. RunStatementAsync awaits it so
   /// that a statement requested at startup does not run before a period is chosen.
   /// </summary>
   private readonly Task _initialLoad;

   public PayslipListViewModel(
      ClientAccess access,
      IPayslipService payslips,
      IParametersService parameters,
      IExerciceService exercices,
      IEmployeeService employees,
      IPrintCoordinator prints,
      INotificationService notifications,
      IMailService mail,
      IMailCoordinator mailCoordinator,
      IBusyService busy,
      Action<PayslipSummaryDto, Action> openCard)
   {
      _payslips = payslips;
      _parameters = parameters;
      _exercices = exercices;
      _employees = employees;
      _prints = prints;
      _notifications = notifications;
      _mail = mail;
      _mailCoordinator = mailCoordinator;
      _busy = busy;
      _openCard = openCard;

      Periods = new ObservableCollection<PeriodDto>();
      Items = [];
      SelectedItems = [];

      // The access object is captured by the CanExecute lambdas below rather than kept in a field,
      // so rights are checked again on each requery.
      RefreshCommand = new RelayCommand(async _ => await LoadPayslipsAsync(), _ => !Blocked);
      // CanExecute blocks paging while a load is running, so repeated clicks cannot queue
      // overlapping page changes.
      PreviousPageCommand = new RelayCommand(async _ => await GoToPageAsync(_pageIndex - 1), _ => _pageIndex > 0 && !_isLoading);
      NextPageCommand = new RelayCommand(async _ => await GoToPageAsync(_pageIndex + 1), _ => _pageIndex + 1 < PageCount && !_isLoading);
      // Creation requires an open period and the Modify right on payroll. A closed period (IsOpen
      // false) or no period (null) both fail the == true test.
      CreateCommand = new RelayCommand(async _ => await CreateAsync(),
         _ => !Blocked && Period?.IsOpen == true && access.Can(SecurityModule.Payroll, AccessRight.Modify));
      CreateOneCommand = new RelayCommand(async _ => await CreateOneAsync(),
         _ => !Blocked && Period?.IsOpen == true && access.Can(SecurityModule.Payroll, AccessRight.Modify));
      // Opens the card only for a single row. Refresh is handed over so the card can trigger a
      // reload of the current page.
      OpenCommand = new RelayCommand(_ =>
      {
         if (Selected is not null)
         {
            _openCard(Selected, Refresh);
         }
      }, _ => Selected is not null && SelectedItems.Count <= 1);
      ValidateCommand = new RelayCommand(async _ => await ValidateAsync(),
         _ => !Blocked && Period?.IsOpen == true && access.Can(SecurityModule.Payroll, AccessRight.Validate));
      // The command parameter is the name of a PayslipAction as a string. ActionTargets returns
      // nothing for a name that does not parse, which keeps the command disabled, so Enum.Parse
      // only runs on valid names.
      StatusCommand = new RelayCommand(
         async action => await ChangeStatusOfSelectionAsync(Enum.Parse<PayslipAction>((string)action!)),
         action => !Blocked && Period?.IsOpen == true && access.Can(SecurityModule.Payroll, AccessRight.Validate)
            && ActionTargets(action).Any());
      // Enabled only when at least one checked payslip is still Draft or Calculated. Validated and
      // paid payslips cannot be recalculated.
      CalculateSelectedCommand = new RelayCommand(
         async _ => await CalculateAsync(selectedOnly: true),
         _ => !Blocked && Period?.IsOpen == true && access.Can(SecurityModule.Payroll, AccessRight.Modify)
            && SelectedItems.Any(i => i.Status is PayslipStatus.Draft or PayslipStatus.Calculated));
      // Uses the period counts in Summary rather than the visible page. This allows recalculation
      // even when the draft and calculated payslips sit on other pages.
      CalculateAllCommand = new RelayCommand(async _ => await CalculateAsync(selectedOnly: false),
         _ => !Blocked && Period?.IsOpen == true && access.Can(SecurityModule.Payroll, AccessRight.Modify)
            && Summary.Draft + Summary.Calculated > 0);
      // Printing and single e-mail need exactly one payslip with a net salary, which the code
      // takes as a sign that it has been calculated. They are disabled when several rows are
      // checked.
      PrintCommand = new RelayCommand(async _ => await PrintAsync(),
         _ => !Blocked && Selected?.NetSalary is not null && SelectedItems.Count <= 1);
      EmailCommand = new RelayCommand(async _ => await PrintAsync(email: true),
         _ => !Blocked && Selected?.NetSalary is not null && SelectedItems.Count <= 1);
      EmailAllCommand = new RelayCommand(async _ => await EmailAllAsync(),
         _ => !Blocked && Period is not null && Summary.Validated + Summary.Paid > 0);
      PrintJournalCommand = new RelayCommand(async _ => await PrintJournalAsync(), _ => !Blocked && Period is not null && Summary.WithResult > 0);
      // The parameter is the export kind ("Journal", "Social", "Transfers") that ExportAsync
      // passes on to the spreadsheet code.
      ExportCommand = new RelayCommand(async kind => await ExportAsync((string)kind!), _ => !Blocked && Period is not null && Summary.WithResult > 0);
      PrintSocialCommand = new RelayCommand(async _ => await PrintStatementAsync(PayrollJournalPrinting.PreviewSocialAsync, "L'état CNSS et AMO"),
         _ => !Blocked && Period is not null && Summary.WithResult > 0);
      PrintTransfersCommand = new RelayCommand(async _ => await PrintStatementAsync(PayrollJournalPrinting.PreviewTransfersAsync, "L'ordre de virement"),
         _ => !Blocked && Period is not null && Summary.WithResult > 0);
      ExportVariablesTemplateCommand = new RelayCommand(async _ => await ExportVariablesTemplateAsync(),
         _ => !Blocked && Period is not null);
      ImportVariablesCommand = new RelayCommand(async _ => await ImportVariablesAsync(), _ => !Blocked && Period?.IsOpen == true
         && access.Can(SecurityModule.Payroll, AccessRight.Modify));
      // Deletion is enabled only if the selection holds a payslip that is still Draft or
      // Calculated and the user has the Delete right.
      DeleteCommand = new RelayCommand(async _ => await DeleteAsync(), _ => !Blocked && Period?.IsOpen == true
         && Deletable().Count > 0 && access.Can(SecurityModule.Payroll, AccessRight.Delete));
      // Closing and reopening are mirror images: Close needs an open period, Reopen a closed one,
      // and both need the Validate right.
      ClosePeriodCommand = new RelayCommand(async _ => await ChangePeriodAsync(PeriodAction.Close), _ => !Blocked && Period?.IsOpen == true
         && access.Can(SecurityModule.Payroll, AccessRight.Validate));
      ReopenPeriodCommand = new RelayCommand(async _ => await ChangePeriodAsync(PeriodAction.Reopen), _ => !Blocked && Period?.IsOpen == false
         && access.Can(SecurityModule.Payroll, AccessRight.Validate));

      // Starts loading periods without waiting. Setting Period at the end of that load starts the
      // first page load.
      _initialLoad = LoadPeriodsAsync();
   }

   /// <summary>
   /// Asks a yes/no question (text, caption). When it is unset, every action that asks for
   /// confirmation stops, because null is not equal to true.
   /// </summary>
   public Func<string, string, bool>? Confirm { get; set; }
   /// <summary>
   /// Asks whether to copy employees from an earlier period. True or false answers the question;
   /// null cancels creation when the delegate is set.
   /// </summary>
   public Func<bool?>? AskCopyPrevious { get; set; }
   /// <summary>
   /// Shows the period range dialog for statements. When it is unset, RunStatementAsync skips the
   /// dialog and uses the displayed period.
   /// </summary>
   public Func<StatementRangeViewModel, bool>? ChooseStatementRange { get; set; }
   /// <summary>
   /// Shows the employee chooser for CreateOneAsync. When it is unset, that action does nothing.
   /// </summary>
   public Func<PayslipForEmployeeViewModel, bool>? ChooseEmployee { get; set; }

   public string Caption => "Paie";
   public string Title => ListTitle;

   public ObservableCollection<PeriodDto> Periods { get; }

   public ObservableCollection<PayslipSummaryDto> Items { get; }

   /// <summary>La page courante (la <see cref="Items">collection elle-même</see>, pas une copie).</summary>
   public IEnumerable<PayslipSummaryDto> ItemsView => Items;

   public PayslipPeriodSummaryDto Summary
   {
      get => _summary;
      private set => Set(ref _summary, value);
   }

   /// <summary>
   /// Raw text as typed; LoadPayslipsAsync trims it and treats blank text as no search.
   /// </summary>
   private string _searchText = string.Empty;
   /// <summary>Chaîne cherchée — la période entière, dans la base — sur le nom, le prénom
   /// ou le matricule du salarié.</summary>
   public string SearchText
   {
      get => _searchText;
      set
      {
         // Null is stored as an empty string. Any real change sends the user back to page 1 and
         // starts a reload without waiting for it.
         if (Set(ref _searchText, value ?? string.Empty))
         {
            _pageIndex = 0;
            _ = LoadPayslipsAsync();
         }
      }
   }

   public string SearchPlaceholder => "Rechercher un salarié, un matricule, un n° de bulletin…";

   /// <summary>
   /// Expression-bodied property: a new command is built each time the binding reads it. It clears
   /// the search through the setter, which reloads the list.
   /// </summary>
   public ICommand ClearSearchCommand => new RelayCommand(_ => SearchText = string.Empty);

   /// <summary>
   /// First entry has a null value, meaning no status filter. It is followed by one entry per
   /// PayslipStatus value, with a label from Texts.Label.
   /// </summary>
   public IReadOnlyList<OptionItem<PayslipStatus?>> StatusFilters { get; } =
      [new OptionItem<PayslipStatus?>(null, "Tous les statuts"),
         .. Enum.GetValues<PayslipStatus>()
            .Select(s => new OptionItem<PayslipStatus?>(s, Texts.Label(s)))];

   private OptionItem<PayslipStatus?>? _statusFilter;
   public OptionItem<PayslipStatus?> StatusFilter
   {
      // Defaults lazily to the first entry (all statuses), so the getter never returns null to the
      // binding.
      get => _statusFilter ??= StatusFilters[0];
      set
      {
         if (Set(ref _statusFilter, value))
         {
            _pageIndex = 0;
            _ = LoadPayslipsAsync();
         }
      }
   }

   /// <summary>« 163 / 1 200 » : ce qui est affiché (filtré) sur le total de la période.</summary>
   public string CountLabel => _total == Summary.Total ? $"{_total}" : $"{_total} / {Summary.Total}";

   /// <summary>50 lignes par page.</summary>
   public const int PageSize = 50;

   /// <summary>Toujours au moins une page — pour que « page 1 / 1 » se lise même à vide.</summary>
   public int PageCount => Math.Max(1, (_total + PageSize - 1) / PageSize);

   /// <summary>
   /// Worked example: 163 payslips on page index 3 holding 13 rows reads "151–163 sur 163 · page 4
   /// / 4". The numbers come from _pageIndex * 50 + 1 and + Items.Count.
   /// </summary>
   public string PageLabel => _total == 0
      ? "Aucun bulletin"
      : $"{_pageIndex * PageSize + 1}–{_pageIndex * PageSize + Items.Count} sur {_total} · page {_pageIndex + 1} / {PageCount}";

   public ICommand PreviousPageCommand { get; }
   public ICommand NextPageCommand { get; }

   Task GoToPageAsync(int index)
   {
      // Clamps the target into [0, PageCount - 1], so an index of -1 or one beyond the end stays
      // on a valid page before the reload.
      _pageIndex = Math.Clamp(index, 0, PageCount - 1);
      return LoadPayslipsAsync();
   }

   /// <summary>
   /// Fetches every payslip of the period through the service, ignoring the search, status,
   /// fortnight and tag filters. It returns an empty list when there is no period.
   /// </summary>
   async Task<IReadOnlyList<PayslipSummaryDto>> LoadAllAsync() =>
      Period is { } period ? await _payslips.GetPayslipsAsync(period.Id) : [];

   /// <summary>
   /// Null means both fortnights; 0 and 1 select one. The value is passed as is to the page,
   /// statement, calculation and creation calls.
   /// </summary>
   public IReadOnlyList<OptionItem<int?>> FortnightFilters { get; } = [
      new OptionItem<int?>(null, "Les deux quinzaines"),
      new OptionItem<int?>(0, "1re quinzaine"),
      new OptionItem<int?>(1, "2e quinzaine"),
   ];

   private OptionItem<int?>? _fortnightFilter;
   /// <summary>Ne regarder qu'une quinzaine — à l'écran comme dans les états, les exports
   /// et les calculs de la période.</summary>
   public OptionItem<int?> FortnightFilter
   {
      // Defaults lazily to the first entry (both fortnights).
      get => _fortnightFilter ??= FortnightFilters[0];
      set
      {
         if (Set(ref _fortnightFilter, value))
         {
            _pageIndex = 0;
            _ = LoadPayslipsAsync();
         }
      }
   }

   /// <summary>Les étiquettes des salariés, en tête « Tous les salariés ».</summary>
   public ObservableCollection<OptionItem<string?>> TagOptions { get; } = [new OptionItem<string?>(null, "Tous les salariés")];

   private string? _tagFilter;
   /// <summary>Le filtrage par étiquette (ou tous), côté serveur, à l'écran comme à l'impression.</summary>
   public string? TagFilter
   {
      get => _tagFilter;
      set
      {
         // Null is stored as an empty string. SelectedTag turns that back into null before any
         // service call.
         if (Set(ref _tagFilter, value ?? string.Empty))
         {
            _pageIndex = 0;
            _ = LoadPayslipsAsync();
         }
      }
   }

   /// <summary>Le filtre d'étiquette, tel qu'il est demandé au serveur (null : tous).</summary>
   private string? SelectedTag => string.IsNullOrEmpty(TagFilter) ? null : TagFilter;

   /// <summary>
   /// Brings TagOptions in line with the service's tag list in place. The first pass removes stale
   /// options after the "all" entry, and the second adds labels that are not yet present, so
   /// existing entries keep their place and bindings see individual changes.
   /// </summary>
   private async Task LoadTagsAsync()
   {
      try
      {
         var labels = await _employees.GetTagsAsync();
         // ToList takes a snapshot so that removing items does not modify the collection while it
         // is being enumerated.
         foreach (var option in TagOptions.Skip(1).Where(o => !labels.Contains(o.Value)).ToList())
         {
            TagOptions.Remove(option);
         }
         foreach (var label in labels.Where(l => TagOptions.All(o => o.Value != l)))
         {
            TagOptions.Add(new OptionItem<string?>(label, label));
         }
      }
      catch (Exception)
      {
         // Les options de filtrage ne sont pas bloquantes.
      }
   }

   /// <summary>Les bulletins d'un état, filtrés par quinzaine et par étiquette : un état vide
   /// pour une étiquette est signalé.</summary>
   private async Task<IReadOnlyList<PayslipSummaryDto>> LoadStatementAsync()
   {
      // The statements ask the service for the whole period again, with fortnight and tag applied,
      // instead of using the page on screen. Search and status filters are not passed.
      if (Period is not { } period)
      {
         return [];
      }
      var tag = SelectedTag;
      var items = await _payslips.GetPayslipsAsync(period.Id, FortnightFilter.Value, tag);
      // An empty result only triggers a notice when a tag is set. The list is returned anyway, so
      // the caller still goes on with an empty statement.
      if (tag is not null && items.Count == 0)
      {
         _notifications.Information($"Aucun bulletin de {period.Label} pour l'étiquette « {tag} ».", ListTitle);
      }
      return items;
   }

   public PeriodDto? Period
   {
      get => _period;
      set
      {
         // On a real change, the status text and command states are refreshed before the reload,
         // so open/closed-dependent buttons update at once, without waiting for the data.
         if (Set(ref _period, value))
         {
            OnPropertyChanged(nameof(PeriodStatusText));
            CommandManager.InvalidateRequerySuggested();
            _pageIndex = 0;
            _ = LoadPayslipsAsync();
         }
      }
   }

   /// <summary>Les bulletins cochés dans la grille.</summary>
   public IReadOnlyList<PayslipSummaryDto> SelectedItems { get; private set; }

   /// <summary>
   /// Synchronise la sélection multiple de la grille et recalcule les commandes.
   /// </summary>
   public void SetSelection(IEnumerable<PayslipSummaryDto> items)
   {
      // Takes a copy of the grid's selection. Later changes to the grid's own collection do not
      // affect SelectedItems until this method is called again.
      SelectedItems = [.. items];
      OnPropertyChanged(nameof(SelectionText));
      CommandManager.InvalidateRequerySuggested();
   }

   /// <summary>« 4 bulletins sélectionnés » : indiqué UNIQUEMENT quand plusieurs bulletins
   /// sont cochés. Avec une ligne seule, la grille suffit à marquer la sélection.</summary>
   public string SelectionText => SelectedItems.Count > 1
      ? $"{SelectedItems.Count} bulletins sélectionnés" : string.Empty;

   public PayslipSummaryDto? Selected
   {
      get => _selected;
      set
      {
         // Command states are requeried on each change because Open, Print and Email depend on the
         // current row.
         if (Set(ref _selected, value))
         {
            CommandManager.InvalidateRequerySuggested();
         }
      }
   }

   public bool IsLoading
   {
      get => _isLoading;
      private set
      {
         // EmptyMessage depends on IsLoading, so it is raised here to hide the empty text during a
         // load and show it again afterwards.
         if (Set(ref _isLoading, value))
         {
            OnPropertyChanged(nameof(EmptyMessage));
         }
      }
   }

   public string PeriodStatusText => Period is null
      ? string.Empty
      : Period.IsOpen ? "Période ouverte" : "Période clôturée : les bulletins sont figés";

   public string? EmptyMessage
   {
      get
      {
         // No message while loading or when rows are shown. Otherwise Summary.Total tells whether
         // the period has payslips at all or the filters hide them.
         if (IsLoading || Items.Count > 0)
         {
            return null;
         }
         return Period is null
            ? "Aucune période : ouvrez d'abord un exercice (Dossier › Exercices)."
            : Summary.Total > 0 ? "Aucun bulletin ne correspond à la recherche." : "Aucun bulletin pour cette période. Cliquez sur « Créer les bulletins ».";
      }
   }

   /// <summary>
   /// Empty until at least one payslip has a result. Amounts use two decimals in the current
   /// culture.
   /// </summary>
   public string TotalsText => Summary.WithResult == 0
      ? string.Empty
      : $"Période : brut {Summary.Gross:N2} · IR {Summary.IncomeTax:N2} · Net à payer {Summary.Net:N2}";

   public ICommand RefreshCommand { get; }
   public ICommand CreateCommand { get; }
   public ICommand CreateOneCommand { get; }
   public ICommand OpenCommand { get; }
   public ICommand ValidateCommand { get; }
   public ICommand StatusCommand { get; }
   public ICommand CalculateSelectedCommand { get; }
   public ICommand CalculateAllCommand { get; }
   public ICommand PrintCommand { get; }
   public ICommand EmailCommand { get; }
   public ICommand EmailAllCommand { get; }
   public ICommand PrintJournalCommand { get; }
   public ICommand ExportCommand { get; }
   /// <summary>
   /// Receives a suggested file name and returns the chosen path, or null to cancel. Every export
   /// and template action stops on null.
   /// </summary>
   public Func<string, string?>? PickSavePath { get; set; }
   /// <summary>
   /// Returns the file chosen for import, or null to cancel.
   /// </summary>
   public Func<string?>? PickOpenPath { get; set; }
   public ICommand ExportVariablesTemplateCommand { get; }
   public ICommand ImportVariablesCommand { get; }
   public ICommand PrintSocialCommand { get; }
   public ICommand PrintTransfersCommand { get; }
   public ICommand DeleteCommand { get; }
   public ICommand ClosePeriodCommand { get; }
   public ICommand ReopenPeriodCommand { get; }

   /// <summary>
   /// Fire-and-forget reload of the current page, handed to the payslip card through _openCard.
   /// </summary>
   void Refresh() => _ = LoadPayslipsAsync();

   async Task LoadPeriodsAsync()
   {
      try
      {
         var periods = await _exercices.GetPeriodsAsync();
         // The collection is cleared and refilled in place, so controls bound to Periods keep the
         // same instance.
         Periods.Clear();
         foreach (var period in periods)
         {
            Periods.Add(period);
         }
         // La période du jour, sinon la première ouverte, sinon la première.
         Period = periods.FirstOrDefault(p => p.StartDate <= DateTime.Today && p.EndDate >= DateTime.Today)
            ?? periods.FirstOrDefault(p => p.IsOpen) ?? periods.FirstOrDefault();
      }
      catch (Exception ex)
      {
         // Only the innermost exception's message is shown. The period list stays as it was when
         // the failure happened.
         _notifications.Error("Les périodes n'ont pas pu être chargées : " + ex.GetBaseException().Message, ListTitle);
      }
   }

   async Task LoadPayslipsAsync()
   {
      // With no period, the screen is reset to empty and the counters to zero without calling the
      // service. The version counter is not changed on this path.
      if (Period is not { } period)
      {
         Items.Clear();
         Summary = PayslipPeriodSummaryDto.Empty;
         _total = 0;
         OnPropertyChanged(nameof(EmptyMessage));
         OnPropertyChanged(nameof(PageLabel));
         return;
      }

      // Captures this load's number. The later checks compare it with _loadVersion, so that only
      // the most recent call can write to the screen.
      var version = ++_loadVersion;
      // The flag is set before the first await, so code that polls IsLoading right after a period
      // change sees the load as running.
      IsLoading = true;
      try
      {
         // Search text is trimmed, and blank text becomes null, which sends no search to the
         // service.
         var search = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim();
         var page = await _payslips.GetPayslipsPageAsync(
            period.Id, FortnightFilter.Value, StatusFilter.Value, search, _pageIndex * PageSize, PageSize, SelectedTag);
         // A newer load started while this one was waiting: its results are dropped, and the newer
         // load will fill the screen.
         if (version != _loadVersion)
         {
            return;
         }
         // Une recherche a pu raccourcir la liste sous la page courante : on revient à la dernière.
         if (page.Items.Count == 0 && page.Total > 0 && _pageIndex > 0)
         {
            // Jumps to the last page that still has rows. With 163 matches, (163 - 1) / 50 = 3, so
            // the page at offset 150 is fetched.
            _pageIndex = (page.Total - 1) / PageSize;
            page = await _payslips.GetPayslipsPageAsync(
               period.Id, FortnightFilter.Value, StatusFilter.Value, search, _pageIndex * PageSize, PageSize, SelectedTag);
            if (version != _loadVersion)
            {
               return;
            }
         }

         _total = page.Total;
         Summary = page.Summary;
         // The current row's id is kept before the list is rebuilt, so the same payslip can be
         // selected again on the new page.
         var selectedId = Selected?.Id;
         // Items is cleared and refilled rather than replaced, because ItemsView and the grid are
         // bound to this same instance.
         Items.Clear();
         foreach (var item in page.Items)
         {
            Items.Add(item);
         }

         // La sélection est remise à la page : la barre d'actions suit ce qui est sélectionné.
         Selected = Items.FirstOrDefault(i => i.Id == selectedId);
         OnPropertyChanged(nameof(TotalsText));
         OnPropertyChanged(nameof(CountLabel));
         OnPropertyChanged(nameof(PageLabel));
         OnPropertyChanged(nameof(EmptyMessage));
         CommandManager.InvalidateRequerySuggested();
      }
      catch (Exception ex)
      {
         _notifications.Error("Les bulletins n'ont pas pu être chargés : " + ex.GetBaseException().Message, ListTitle);
      }
      finally
      {
         // Only the latest load clears the flag, so an overtaken load that finishes first cannot
         // hide the spinner while the newer one is still running.
         if (version == _loadVersion)
         {
            IsLoading = false;
         }
      }
   }

   /// <summary>Un bulletin pour un salarié sans bulletin de la période.</summary>
   async Task CreateOneAsync()
   {
      // Does nothing without a period or without an employee chooser from the view.
      if (Period is not { } period || ChooseEmployee is null)
      {
         return;
      }
      var choice = new PayslipForEmployeeViewModel(_employees, period.Label);
      // Stops when the dialog is cancelled or no employee was chosen.
      if (!ChooseEmployee(choice) || choice.EmployeeId is not { } employeeId)
      {
         return;
      }

      await RunAsync(async () =>
      {
         // Un passage par rythme de versement.
         var done = new List<CreatePayslipsResultDto>();
         // The same employee is submitted once for each of the values 0, 1 and 2. The service
         // decides which of these calls actually creates a payslip, and their results are summed.
         foreach (var quinzaine in new[] { 0, 1, 2 })
         {
            done.Add(await _payslips.CreateAsync(period.Id, [employeeId], quinzaine, choice.CopyPrevious));
         }

         var created = done.Sum(r => r.Created);
         var failures = done.SelectMany(r => r.Failures).ToList();
         if (failures.Count > 0)
         {
            // Only the first three failure messages are shown, for 12 seconds. Failures take
            // priority over the count of created payslips.
            _notifications.Warning("Bulletin créé mais à corriger :\n" + string.Join('\n', failures.Take(3)), ListTitle, TimeSpan.FromSeconds(12));
         }
         else if (created == 0)
         {
            // Zero created with no failures means every call skipped this employee.
            _notifications.Information("Ce salarié a déjà son bulletin pour cette période (ou n'est pas sous contrat).", ListTitle);
         }
         else
         {
            _notifications.Success($"{created} bulletin(s) créé(s) et calculé(s).", ListTitle);
         }
      }, "Le bulletin n'a pas pu être créé", "Création du bulletin…");
   }

   async Task CreateAsync()
   {
      if (Period is not { } period)
      {
         return;
      }
      var copy = false;
      // The copy question is asked only when the period has no payslip at all (per Summary).
      // Otherwise copy stays false.
      if (Summary.Total == 0)
      {
         // A null answer cancels only when the delegate is set. Without a delegate the code goes
         // on with copy = false.
         if (AskCopyPrevious?.Invoke() is not { } decision)
         {
            // Reprendre les salariés d'une période antérieure ? Oui/Non, ou annuler.
            if (AskCopyPrevious is not null)
            {
               return;
            }
         }
         else
         {
            copy = decision;
         }
      }

      await RunAsync(async () =>
      {
      // Un rythme filtré ne crée que le sien ; sans filtre, les trois rythmes sont créés.
      var quinzaines = FortnightFilter.Value is { } filtered ? new[] { filtered } : new[] { 0, 1, 2 };
      var done = new List<CreatePayslipsResultDto>();
      foreach (var quinzaine in quinzaines)
      {
         // A null employee list asks the service to create payslips for all employees it selects,
         // once for each fortnight value in quinzaines.
         done.Add(await _payslips.CreateAsync(period.Id, null, quinzaine, copy));
      }

      var created = done.Sum(r => r.Created);
      var failures = new List<string>();
      failures.AddRange(done.SelectMany(r => r.Failures));
      if (failures.Count > 0)
      {
         // The warning gives the number created, the number of failures and the first four failure
         // messages.
         _notifications.Warning($"{created} bulletin(s) créé(s), {failures.Count} à corriger :\n{string.Join('\n', failures.Take(4))}",
            ListTitle, TimeSpan.FromSeconds(12));
      }
      else if (created == 0)
      {
         _notifications.Information("Tous les salariés concernés ont déjà leur bulletin pour cette période.", ListTitle);
      }
      else
      {
         _notifications.Success($"{created} bulletin(s) créé(s) et calculé(s).", ListTitle);
      }
      }, "Les bulletins n'ont pas pu être créés", "Création et calcul des bulletins…");
   }

   async Task CalculateAsync(bool selectedOnly)
   {
      if (Period is not { } period)
      {
         return;
      }
      // Null ids with selectedOnly false means "every payslip the service recalculates for this
      // period", narrowed by the fortnight filter below.
      IReadOnlyList<Guid>? ids = null;
      string question;
      if (selectedOnly)
      {
         // Validated and paid rows in the selection are dropped. If none are left, the user is
         // told and nothing is sent.
         var targets = SelectedItems.Where(i => i.Status is PayslipStatus.Draft or PayslipStatus.Calculated).ToList();
         if (targets.Count == 0)
         {
            _notifications.Information("Aucun des bulletins sélectionnés ne peut être recalculé (validés ou payés).", ListTitle);
            return;
         }
         ids = [.. targets.Select(i => i.Id)];
         question = $"Recalculer {targets.Count} bulletin(s) sélectionné(s) ?";
      }
      else
      {
         // The count in the question comes from the summary counts Draft + Calculated. Those
         // counts are not recomputed with the fortnight filter here, while the call below does
         // pass it.
         var toCalculate = Summary.Draft + Summary.Calculated;
         question = $"Recalculer les {toCalculate} bulletin(s) non validé(s) de la période ? Les bulletins validés ne sont pas touchés.";
      }

      // Anything but an explicit yes, including a missing Confirm delegate, cancels.
      if (Confirm?.Invoke(question, ListTitle) != true)
      {
         return;
      }

      await RunAsync(async () =>
      {
         // Explicit ids are recalculated without a fortnight filter. For the whole period, the
         // screen's fortnight filter is passed instead.
         var result = await _payslips.CalculateManyAsync(period.Id, ids, selectedOnly ? null : FortnightFilter.Value);
         if (result.Failures.Count > 0)
         {
            _notifications.Warning($"{result.Calculated} bulletin(s) recalculé(s), {result.Failures.Count} à corriger (laissés tels quels) :\n{string.Join('\n', result.Failures.Take(4))}",
               ListTitle, TimeSpan.FromSeconds(12));
         }
         else
         {
            _notifications.Success($"{result.Calculated} bulletin(s) recalculé(s).", ListTitle);
         }
      }, "Le recalcul a échoué", "Recalcul des bulletins…");
   }

   /// <summary>Valide les bulletins calculés de la période — la validation d'abord, le payement ensuite.</summary>
   async Task ValidateAsync()
   {
      IReadOnlyList<PayslipSummaryDto> all;
      try
      {
         // Reads the whole period unfiltered, so validation reaches calculated payslips on every
         // page and in every fortnight.
         all = await LoadAllAsync();
      }
      catch (Exception ex)
      {
         _notifications.Error("La validation a échoué : " + ex.GetBaseException().Message, ListTitle);
         return;
      }
      // Only payslips that are Calculated at load time are sent. Drafts and payslips already
      // validated or paid are ignored.
      var calculated = all.Where(i => i.Status == PayslipStatus.Calculated).ToList();
      if (calculated.Count == 0)
      {
         _notifications.Information("Aucun bulletin calculé à valider.", ListTitle);
         return;
      }
      if (Confirm?.Invoke($"Valider {calculated.Count} bulletin(s) calculé(s) ? Un bulletin validé n'est plus modifiable.", ListTitle) != true)
      {
         return;
      }

      await RunAsync(async () =>
      {
         var failures = new List<string>();
         foreach (var payslip in calculated)
         {
            try
            {
               // Each payslip is sent with its Etag. A failure on one is recorded and the loop
               // goes on with the next.
               await _payslips.ChangeStatusAsync(payslip.Id, PayslipAction.Validate, payslip.Etag);
            }
            catch (Exception ex)
            {
               // Failure lines give the employee number and the innermost error message; the
               // warning shows the first four.
               failures.Add(payslip.EmployeeNumber + " : " + ex.GetBaseException().Message);
            }
         }
         if (failures.Count > 0)
         {
            _notifications.Warning($"{failures.Count} bulletin(s) non validé(s) :\n{string.Join('\n', failures.Take(4))}", ListTitle, TimeSpan.FromSeconds(12));
         }
         else
         {
            _notifications.Success($"{calculated.Count} bulletin(s) validé(s).", ListTitle);
         }
      }, "La validation a échoué", "Validation des bulletins…");
   }

   /// <summary>
   /// Produit un état de paie (journal, état, livre, CNSS et AMO, virements, ou leur export Excel)
   /// pour la période affichée, ou le dit quand il n'y a encore rien à sortir.
   /// </summary>
   public async Task RunStatementAsync(string kind)
   {
      // Waits for the first period load, then polls every 100 ms until the page load started by
      // the period change is finished. Summary is only reliable once both are done.
      await _initialLoad;
      while (IsLoading)
      {
         await Task.Delay(100);
      }
      // Nothing is produced when there is no period or no payslip with a result yet. The message
      // says which case applies.
      if (Period is null || Summary.WithResult == 0)
      {
         _notifications.Information(Period is null
            ? "Aucune période : ouvrez d'abord un exercice (Dossier › Exercices)."
            : "Aucun bulletin calculé pour cette période.", ListTitle);
         return;
      }

      // Only these kinds offer a range of periods. "Transfers" and "ExcelTransfers" always use the
      // displayed period, and without a ChooseStatementRange delegate every kind does.
      if (kind is "Journal" or "State" or "Book" or "Social" or "ExcelJournal" or "ExcelSocial" && ChooseStatementRange is not null)
      {
         // The dialog starts from the displayed period and lists all loaded periods. Its title is
         // picked by StatementTitle.
         var choice = new StatementRangeViewModel(Periods, Period, StatementTitle(kind));
         if (!ChooseStatementRange(choice))
         {
            return;
         }
         // A range of several periods goes to RunRangeStatementAsync, and the displayed period is
         // left unchanged.
         if (!choice.Result.IsSingle)
         {
            // Une plage fabrique son état sans toucher la période affichée.
            await RunRangeStatementAsync(kind, choice.Result);
            return;
         }
         // Une seule période : on ne change la période affichée que si c'en est une autre.
         if (choice.Result.Periods[0].Id != Period.Id)
         {
            // Takes the instance held in Periods with the same id. Assigning it goes through the
            // setter, which starts a new page load.
            Period = Periods.First(p => p.Id == choice.Result.Periods[0].Id);
         }
         // Le changement de période relance la recherche : attendre qu'elle soit
         // finie, sans quoi l'état s'imprimerait sur les bulletins de l'ancienne période.
         await _initialLoad;
         while (IsLoading)
         {
            await Task.Delay(100);
         }
      }

      // The single-period path. Kinds without a case here produce nothing.
      switch (kind)
      {
         case "Journal":
            await PrintJournalAsync();
            break;
         case "State":
            await PrintPeriodAsync(PayrollJournalPrinting.PreviewStateAsync, "L'état de paie");
            break;
         case "Book":
            await PrintPeriodAsync(PayrollJournalPrinting.PreviewBookAsync, "Le livre de paie");
            break;
         case "Social":
            await PrintStatementAsync(PayrollJournalPrinting.PreviewSocialAsync, "L'état CNSS et AMO");
            break;
         case "Transfers":
            await PrintStatementAsync(PayrollJournalPrinting.PreviewTransfersAsync, "L'ordre de virement");
            break;
         case "ExcelJournal":
            await ExportAsync("Journal");
            break;
         case "ExcelSocial":
            await ExportAsync("Social");
            break;
         case "ExcelTransfers":
            await ExportAsync("Transfers");
            break;
      }
   }

   /// <summary>
   /// Default branch covers "Social" and "ExcelSocial", the other kinds that reach the range
   /// dialog. Every other string also ends up with this title.
   /// </summary>
   static string StatementTitle(string kind) => kind switch
   {
      "Journal" or "ExcelJournal" => "Journal de paie",
      "State" => "État de paie",
      "Book" => "Livre de paie",
      _ => "État CNSS et AMO"
   };

   /// <summary>L'état d'une plage de périodes : en aperçu, ou exporté vers un classeur Excel.</summary>
   async Task RunRangeStatementAsync(string kind, StatementRange range)
   {
      // Excel kinds are recognised by their "Excel" prefix, compared ordinally.
      var excel = kind.StartsWith("Excel", StringComparison.Ordinal);
      // La quinzaine et l'étiquette filtrent AUSSI la plage.
      var publishKind = kind switch
      {
         "Journal" or "ExcelJournal" => "Journal",
         "State" => "State",
         "Book" => "Book",
         _ => "Social",
      };
      // Fortnight and tag are read once here, so a filter change during the export does not affect
      // this run.
      var fortnight = FortnightFilter.Value;
      var tag = SelectedTag;
      var name = StatementTitle(kind);
      string? path = null;
      if (excel)
      {
         // The file name suggested for an export is built from the statement name and the range
         // label. A cancelled dialog stops before any busy indicator starts.
         path = PickSavePath?.Invoke(name + " " + range.Label + ".xlsx");
         if (path is null)
         {
            return;
         }
      }
      // The busy scope lasts until the method returns, and covers the export or the preview.
      using var busy = _busy.Begin($"Préparation de {name.ToLowerInvariant()} ({range.Label})…");
      try
      {
         if (path is not null)
         {
            var bytes = await PayrollJournalPrinting.ExportRangeAsync(publishKind, _payslips, _employees, range, fortnight, tag);
            // Bytes are written only after the whole workbook has been built, so a failure while
            // building leaves any existing file as it was.
            await File.WriteAllBytesAsync(path, bytes);
            _notifications.Success("Exporté : " + Path.GetFileName(path), ListTitle);
         }
         else
         {
            await PayrollJournalPrinting.PreviewRangeAsync(publishKind, _prints, _payslips, _employees, range, fortnight, tag);
         }
      }
      catch (IOException ex)
      {
         _notifications.Error("Impossible d'écrire le fichier (est-il ouvert dans Excel ?) : " + ex.Message, ListTitle);
      }
      catch (Exception ex)
      {
         _notifications.Error(name + " n'a pas pu être produit : " + ex.GetBaseException().Message, ListTitle);
      }
   }

   /// <summary>Expédie, un par un, les bulletins validés de la période à l'adresse de leur
   /// salarié.</summary>
   async Task EmailAllAsync()
   {
      // Loads the whole period, unfiltered, as in ValidateAsync.
      IReadOnlyList<PayslipSummaryDto> all;
      try
      {
         all = await LoadAllAsync();
      }
      catch (Exception ex)
      {
         _notifications.Error("L'envoi des bulletins a échoué : " + ex.GetBaseException().Message, ListTitle);
         return;
      }
      var sendable = all.Where(IsSendable).ToList();
      // When nothing can be sent, or there is no period, the method returns without a message.
      if (sendable.Count == 0 || Period is not { } period)
      {
         return;
      }

      // Without mail settings, the user may open the settings editor. If settings are still
      // missing afterwards, sending stops.
      if (_mail.Settings is null)
      {
         if (Confirm?.Invoke("La messagerie n'est pas encore paramétrée : indiquez le compte qui enverra les bulletins.\n\nLa paramétrer maintenant ?", ListTitle) != true)
         {
            return;
         }
         _mailCoordinator.EditSettings();
         if (_mail.Settings is null)
         {
            return;
         }
      }

      // Counts the payslips that are neither Validated nor Paid, so the question can say how many
      // will not be sent.
      var blocked = all.Count(p => p.Status != PayslipStatus.Validated && p.Status != PayslipStatus.Paid);
      var warning = $"Envoyer {sendable.Count} bulletin(s) validé(s) de {period.Label} par e-mail, un message par salarié, depuis {_mail.Settings.SenderAddress} ?\n\n"
         + "Chaque salarié reçoit son bulletin en PDF non protégé : ne l'envoyez qu'à des adresses vérifiées."
         + (blocked > 0 ? $"\n\n{blocked} bulletin(s) non validé(s) ne sont pas envoyés." : string.Empty);
      if (Confirm?.Invoke(warning, ListTitle) != true)
      {
         return;
      }

      // Handles its own busy state instead of using RunAsync. No page reload follows the sending.
      using var busy = _busy.Begin($"Envoi de {sendable.Count} bulletin(s) par e-mail…");
      // Setting _isBusy and requerying turns Blocked on, which disables the other commands during
      // the sending.
      _isBusy = true;
      CommandManager.InvalidateRequerySuggested();
      _notifications.Information($"Envoi de {sendable.Count} bulletin(s) en cours…", ListTitle);
      try
      {
         // Sends every payslip in sendable. The result gives the number sent, the employees
         // without an address and the failures.
         var result = await PayslipPrinting.SendAsync(_prints, _employees, _payslips, _parameters, _mail, sendable);
         var lines = new List<string> { $"{result.Sent} bulletin(s) envoyé(s)." };
         if (result.WithoutAddress.Count > 0)
         {
            // Lists at most five employees without an address, followed by "…" when there are
            // more.
            lines.Add($"Sans adresse e-mail ({result.WithoutAddress.Count}) : " + string.Join(", ", result.WithoutAddress.Take(5)) + (result.WithoutAddress.Count > 5 ? "…" : string.Empty));
         }
         if (result.Failed.Count > 0)
         {
            lines.Add($"Échecs ({result.Failed.Count}) :\n{string.Join('\n', result.Failed.Take(4))}");
         }
         var message = string.Join('\n', lines);
         // Any missing address or failure turns the summary into a warning shown for 15 seconds.
         if (result.WithoutAddress.Count > 0 || result.Failed.Count > 0)
         {
            _notifications.Warning(message, ListTitle, TimeSpan.FromSeconds(15));
         }
         else
         {
            _notifications.Success(message, ListTitle);
         }
      }
      catch (Exception ex)
      {
         _notifications.Error("L'envoi des bulletins a échoué : " + ex.GetBaseException().Message, ListTitle);
      }
      finally
      {
         // Reset in finally, so the commands come back even if sending throws.
         _isBusy = false;
         CommandManager.InvalidateRequerySuggested();
      }
   }

   async Task PrintAsync(bool email = false)
   {
      if (Selected is not { } row)
      {
         return;
      }
      // The busy text depends on the email flag, which is also passed on to the preview.
      using var busy = _busy.Begin(email ? "Préparation du message…" : "Préparation du bulletin…");
      try
      {
         // Reloads the full payslip by id. If the service returns null, the exception raised here
         // is reported through the same error message as a failed print.
         var payslip = await _payslips.GetPayslipAsync(row.Id) ?? throw new InvalidOperationException("Le bulletin n'existe plus.");
         await PayslipPrinting.PreviewAsync(_prints, _employees, _payslips, _parameters, payslip, email);
      }
      catch (Exception ex)
      {
         _notifications.Error("Le bulletin n'a pas pu être imprimé : " + ex.GetBaseException().Message, ListTitle);
      }
   }

   /// <summary>
   /// Runs a statement preview that takes the employee service, on the payslips from
   /// LoadStatementAsync. It is used for the CNSS/AMO statement and for transfers.
   /// </summary>
   async Task PrintStatementAsync(Func<IPrintCoordinator, IPayslipService, IEmployeeService, PeriodDto, IEnumerable<PayslipSummaryDto>, Task> preview, string name)
   {
      if (Period is not { } period)
      {
         return;
      }
      using var busy = _busy.Begin("Préparation de " + name.ToLowerInvariant() + "…");
      try
      {
         // LoadStatementAsync runs inside the busy scope and the try block, so a failed load shows
         // up as a printing error under this name.
         await preview(_prints, _payslips, _employees, period, await LoadStatementAsync());
      }
      catch (Exception ex)
      {
         _notifications.Error(name + " n'a pas pu être imprimé : " + ex.GetBaseException().Message, ListTitle);
      }
   }

   async Task ExportAsync(string kind)
   {
      if (Period is not { } period)
      {
         return;
      }
      // The suggested file name comes from the spreadsheet code for this kind and period, with
      // .xlsx added.
      var filename = PayrollJournalPrinting.FileTitle(kind, period) + ".xlsx";
      var path = PickSavePath?.Invoke(filename);
      if (path is null)
      {
         return;
      }
      using var busy = _busy.Begin("Export vers Excel en cours…");
      try
      {
         // La quinzaine et l'étiquette, comme à l'écran ; les bulletins de la période entière
         // sont relus au serveur : la page à l'écran n'en montre qu'une partie.
         var bytes = await PayrollJournalPrinting.ExportAsync(kind, _payslips, _employees, period, await LoadStatementAsync());
         await File.WriteAllBytesAsync(path, bytes);
         _notifications.Success("Exporté : " + Path.GetFileName(path), ListTitle);
      }
      catch (IOException ex)
      {
         _notifications.Error("Impossible d'écrire le fichier (est-il ouvert dans Excel ?) : " + ex.Message, ListTitle);
      }
      catch (Exception ex)
      {
         _notifications.Error("L'export a échoué : " + ex.GetBaseException().Message, ListTitle);
      }
   }

   /// <summary>
   /// Same pattern as PrintStatementAsync for previews that do not take the employee service (state
   /// and book).
   /// </summary>
   async Task PrintPeriodAsync(Func<IPrintCoordinator, IPayslipService, PeriodDto, IEnumerable<PayslipSummaryDto>, Task> preview, string name)
   {
      if (Period is not { } period)
      {
         return;
      }
      using var busy = _busy.Begin("Préparation de " + name.ToLowerInvariant() + "…");
      try
      {
         await preview(_prints, _payslips, period, await LoadStatementAsync());
      }
      catch (Exception ex)
      {
         _notifications.Error(name + " n'a pas pu être imprimé : " + ex.GetBaseException().Message, ListTitle);
      }
   }

   /// <summary>
   /// Previews the payroll journal for the displayed period, using the payslips from
   /// LoadStatementAsync with fortnight and tag applied.
   /// </summary>
   async Task PrintJournalAsync()
   {
      if (Period is not { } period)
      {
         return;
      }
      using var busy = _busy.Begin("Préparation du journal de paie…");
      try
      {
         await PayrollJournalPrinting.PreviewAsync(_prints, _payslips, period, await LoadStatementAsync());
      }
      catch (Exception ex)
      {
         _notifications.Error("Le journal n'a pas pu être imprimé : " + ex.GetBaseException().Message, ListTitle);
      }
   }

   async Task ExportVariablesTemplateAsync()
   {
      if (Period is not { } period)
      {
         return;
      }
      // The template file name comes from the period label. A cancelled dialog stops before
      // anything is read.
      var path = PickSavePath?.Invoke("Variables de paie " + period.Label + ".xlsx");
      if (path is null)
      {
         return;
      }
      try
      {
         // Active employees only, sorted by number with a case-insensitive ordinal comparison.
         // Each row is reduced to a number and a full name.
         IEnumerable<(string Number, string Name)> staff =
            (await _employees.GetEmployeesAsync(activeOnly: true)).OrderBy(e => e.Number, StringComparer.OrdinalIgnoreCase)
               .Select(e => (e.Number, e.FullName));
         // Les primes actives saisies au bulletin ; celles exprimées en pourcentage de la base
         // ne sont pas saisies : elles ne sont pas offertes ici.
         var earnings = (await _parameters.GetEarningsAsync(activeOnly: true))
            .Where(e => e.PercentOfBase is null).OrderBy(e => e.Label, StringComparer.CurrentCultureIgnoreCase)
            .Select(e => e.Label).ToList();
         // The template is built from the period label, the employees and the earnings labels, and
         // written in one call.
         await File.WriteAllBytesAsync(path, PayslipVariablesSheet.Template(period.Label, staff, earnings));
         _notifications.Success("Gabarit enregistré : " + Path.GetFileName(path), ListTitle);
      }
      catch (IOException ex)
      {
         _notifications.Error("Impossible d'écrire le fichier (est-il ouvert dans Excel ?) : " + ex.Message, ListTitle);
      }
      catch (Exception ex)
      {
         _notifications.Error("Le gabarit n'a pas pu être créé : " + ex.GetBaseException().Message, ListTitle);
      }
   }

   async Task ImportVariablesAsync()
   {
      // Stops without a period or when no file is chosen. The check on the period comes first, so
      // the open dialog is shown only when a period exists.
      if (Period is not { } period || PickOpenPath?.Invoke() is not { } path)
      {
         return;
      }
      await RunAsync(async () =>
      {
         IReadOnlyList<PayslipVariableRow> rows;
         IReadOnlyList<string> problems;
         try
         {
            // FileShare.ReadWrite lets the file be read even while another program has it open for
            // writing.
            await using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Collects the readable rows and, in problems, the remarks about the rows it could not
            // use.
            rows = PayslipVariablesSheet.Read(ExcelImport.ReadRows(file), out problems);
         }
         catch (Exception ex) when (ex is InvalidDataException or IOException or DocumentFormat.OpenXml.Packaging.OpenXmlPackageException)
         {
            _notifications.Error("Le fichier n'a pas pu être lu (est-ce un classeur Excel .xlsx ?) : " + ex.Message, ListTitle);
            // Returns from the lambda only. RunAsync still clears the busy state and reloads the
            // page.
            return;
         }
         // With no usable row, the first four problems are shown, or a fixed message if there are
         // none.
         if (rows.Count == 0)
         {
            _notifications.Warning(problems.Count > 0 ? string.Join(NL, problems.Take(4)) : "La feuille ne contient aucune ligne avec un matricule.",
               ListTitle, TimeSpan.FromSeconds(12));
            return;
         }
         // When no fortnight filter is chosen, 0 is sent to the service.
         var result = await _payslips.ImportVariablesAsync(period.Id, rows, FortnightFilter.Value ?? 0);
         // Read problems and service failures are reported together. Up to five are listed, with
         // "…" when there are more.
         var remarks = problems.Concat(result.Failures).ToList();
         if (remarks.Count > 0)
         {
            _notifications.Warning($"{result.Updated} bulletin(s) mis à jour, {remarks.Count} remarque(s) :{NL}{string.Join(NL, remarks.Take(5))}{(remarks.Count > 5 ? NL + "…" : string.Empty)}",
               ListTitle, TimeSpan.FromSeconds(15));
         }
         else
         {
            _notifications.Success($"{result.Updated} bulletin(s) mis à jour et recalculé(s).", ListTitle);
         }
      }, "L'import a échoué", "Import des variables de paie…");
   }

   /// <summary>
   /// Checked rows take priority. Without any, the current row alone is used, or nothing when there
   /// is no current row.
   /// </summary>
   IReadOnlyList<PayslipSummaryDto> Targets() => SelectedItems.Count > 0 ? SelectedItems : Selected is { } one ? [one] : [];

   /// <summary>Ce que la suppression peut détruire dans la sélection : les bulletins
   /// non validés (brouillons et calculés).</summary>
   List<PayslipSummaryDto> Deletable() =>
      Targets().Where(i => i.Status is PayslipStatus.Draft or PayslipStatus.Calculated).ToList();

   async Task DeleteAsync()
   {
      // Only Draft and Calculated payslips among the targets are deleted. Validated or paid ones
      // in a mixed selection are skipped without a word.
      var targets = Deletable();
      if (targets.Count == 0)
      {
         return;
      }
      // One target is named by the employee's name; several are given as a count.
      var question = targets.Count == 1
         ? "Supprimer le bulletin de " + targets[0].EmployeeName + " ?"
         : $"Supprimer les {targets.Count} bulletins sélectionnés ?";
      if (Confirm?.Invoke(question, ListTitle) != true)
      {
         return;
      }
      await RunAsync(async () =>
      {
         var failures = new List<string>();
         foreach (var payslip in targets)
         {
            try
            {
               // Deletions are sent one by one. A failure is recorded and the loop goes on.
               await _payslips.DeleteAsync(payslip.Id);
            }
            catch (Exception ex)
            {
               failures.Add(payslip.EmployeeNumber + " : " + ex.GetBaseException().Message);
            }
         }
         if (failures.Count > 0)
         {
            _notifications.Warning($"{failures.Count} bulletin(s) non supprimé(s) :\n{string.Join('\n', failures.Take(4))}", ListTitle, TimeSpan.FromSeconds(12));
         }
         else
         {
            _notifications.Success(targets.Count == 1 ? "Bulletin supprimé." : $"{targets.Count} bulletins supprimés.", ListTitle);
         }
      }, "Le bulletin n'a pas pu être supprimé", "Suppression des bulletins…");
   }

   /// <summary>
   /// Returns the targets whose status matches the status required by the action. A null,
   /// non-string or unknown name gives an empty list, which keeps StatusCommand disabled.
   /// </summary>
   IEnumerable<PayslipSummaryDto> ActionTargets(object? action)
   {
      if (action is not string name || !Enum.TryParse<PayslipAction>(name, out var parsed))
      {
         return [];
      }
      // Each action applies only to payslips in one source status. Validate needs Calculated.
      // MarkPaid and BackToCalculated need Validated. Every other action (UndoPaid) is taken as
      // acting on Paid payslips.
      var from = parsed switch
      {
         PayslipAction.Validate => PayslipStatus.Calculated,
         PayslipAction.MarkPaid or PayslipAction.BackToCalculated => PayslipStatus.Validated,
         _ => PayslipStatus.Paid
      };
      // Deferred query: it is evaluated again against the selection each time it is enumerated, as
      // CanExecute's Any() does.
      return Targets().Where(i => i.Status == from);
   }

   /// <summary>Valider, remettre à « calculé », payer, annuler le payement — mêmes pour une
   /// sélection d'un ou de plusieurs bulletins (la barre d'actions agit sur ce qui est coché).</summary>
   async Task ChangeStatusOfSelectionAsync(PayslipAction action)
   {
      // The enum value is turned back into its name so the same filtering as CanExecute applies,
      // and ToList fixes the targets before any await.
      var targets = ActionTargets(action.ToString()).ToList();
      if (targets.Count == 0)
      {
         return;
      }
      // Validate and BackToCalculated map to their French verbs; every other action maps to an
      // empty string.
      var label = action switch
      {
         PayslipAction.Validate => "Valider",
         PayslipAction.BackToCalculated => "Remettre à « calculé »",
         _ => string.Empty
      };
      // Only Validate and BackToCalculated ask for confirmation. Any other action gets an empty
      // label and runs without a question.
      if (label.Length > 0 && Confirm?.Invoke($"{label} {targets.Count} bulletin(s) ?{(action == PayslipAction.Validate ? " Un bulletin validé n'est plus modifiable." : string.Empty)}", ListTitle) != true)
      {
         return;
      }
      await RunAsync(async () =>
      {
         var failures = new List<string>();
         foreach (var payslip in targets)
         {
            try
            {
               // Each payslip is sent with its Etag. Failures are collected and the loop goes on
               // with the next payslip.
               await _payslips.ChangeStatusAsync(payslip.Id, action, payslip.Etag);
            }
            catch (Exception ex)
            {
               failures.Add(payslip.EmployeeNumber + " : " + ex.GetBaseException().Message);
            }
         }
         if (failures.Count > 0)
         {
            _notifications.Warning($"{failures.Count} bulletin(s) non modifié(s) :\n{string.Join('\n', failures.Take(4))}", ListTitle, TimeSpan.FromSeconds(12));
         }
         else
         {
            _notifications.Success($"{targets.Count} bulletin(s) modifié(s).", ListTitle);
         }
      }, "Le changement de statut a échoué", "Changement de statut des bulletins…");
   }

   async Task ChangePeriodAsync(PeriodAction action)
   {
      if (Period is not { } period)
      {
         return;
      }
      await RunAsync(async () =>
      {
         // The service returns the updated period, which replaces the old entry in Periods and
         // becomes the displayed period.
         var changed = await _exercices.ChangePeriodStatusAsync(period.Id, action);
         // IndexOf finds the entry equal to the displayed period. If there is none, Periods is
         // left unchanged and only Period is updated.
         var index = Periods.IndexOf(period);
         if (index >= 0)
         {
            Periods[index] = changed;
         }
         // Goes through the setter, which refreshes the status text, requeries commands and
         // reloads the page. RunAsync then reloads the page a second time.
         Period = changed;
         _notifications.Success(action == PeriodAction.Close ? changed.Label + " clôturé." : changed.Label + " rouvert.", ListTitle);
      }, action == PeriodAction.Close ? "La période n'a pas pu être clôturée" : "La période n'a pas pu être rouverte", "Traitement des bulletins…");
   }

   /// <summary>
   /// True while this view model runs an action or while the shared busy service reports any work.
   /// </summary>
   bool Blocked => _isBusy || _busy.IsBusy;

   /// <summary>
   /// Wraps an action that changes data: a busy scope with the given text, the local busy flag, one
   /// error notification prefixed with the failure text, and then a reload of the current page.
   /// </summary>
   async Task RunAsync(Func<Task> action, string failure, string working = "Traitement des bulletins…")
   {
      using var busy = _busy.Begin(working);
      _isBusy = true;
      CommandManager.InvalidateRequerySuggested();
      try
      {
         await action();
      }
      catch (Exception ex)
      {
         // Only exceptions the action lets escape reach here. Per-item failures collected inside
         // the action are reported by the action itself.
         _notifications.Error(failure + " : " + ex.GetBaseException().Message, ListTitle);
      }
      finally
      {
         // Cleared in finally, so the commands are enabled again even when the action throws.
         _isBusy = false;
         CommandManager.InvalidateRequerySuggested();
      }
      // The reload runs on success and on failure. The using declaration keeps the busy scope open
      // until this reload completes, while the local flag is already cleared.
      await LoadPayslipsAsync();
   }
}
