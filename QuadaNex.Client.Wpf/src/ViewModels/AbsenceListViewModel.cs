/*
 * Lists absences with the most recent first and edits one at a time. The list view model fetches
 * DTOs from the absence service and sorts them by start date, newest first. It wraps each DTO in
 * an AbsenceItem and filters on the employee name, the type label and the note. It passes an
 * item's DTO to a new editor, or its Id to the service to delete it. The editor copies the DTO
 * into its own fields, or keeps today's dates when there is no DTO. It re-raises the dependent
 * display properties as the dates and type change, validates, and sends a SaveAbsenceCommand whose
 * id is null for a new absence.
 */
using System.Windows;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Registre des absences et congés ; la recherche porte sur le salarié, la nature et la remarque.
/// </summary>
public sealed class AbsenceListViewModel : RecordListViewModel<AbsenceItem>
{
    private readonly IAbsenceService _absences;
    private readonly IEmployeeService _employees;

    public AbsenceListViewModel(IAbsenceService service, IEmployeeService employees, INotificationService notifications, QuadaNex.Client.Wpf.Services.ClientAccess access)
        : base(notifications, access)
    {
        _absences = service;
        _employees = employees;
    }

    public override string Title => "Absences et congés";
    public override string NewLabel => "Nouvelle absence";
    public override string SearchPlaceholder => "Rechercher un salarié, une nature d'absence, une remarque…";
    protected override string EmptyText => "Aucune absence. Cliquez sur « Nouvelle absence » pour saisir un congé, une maladie, une absence autorisée…";

    protected override async Task<IEnumerable<AbsenceItem>> LoadItemsAsync()
    {
        var dtos = await _absences.GetAbsencesAsync();
        // Sorting descending on StartDate puts the latest absence at the top of the list.
        return dtos.OrderByDescending(a => a.StartDate).Select(a => new AbsenceItem(a));
    }

    protected override bool Matches(AbsenceItem item, string text)
        => Contains(item.EmployeeName, text) || Contains(item.TypeLabel, text) || Contains(item.Note, text);

    /// <summary>
    /// A null item gives an editor with no id, today's dates and the default type and half-day.
    /// </summary>
    protected override EditorViewModel CreateEditor(AbsenceItem? item) => new AbsenceEditorViewModel(_absences, _employees, item?.Dto);

    protected override Task DeleteItemAsync(AbsenceItem item) => _absences.DeleteAsync(item.Dto.Id);

    protected override string Describe(AbsenceItem item) => $"l'absence de {item.EmployeeName} ({item.Period})";
}

/// <summary>Saisie d'une absence : salarié, nature, période, demi-journée.</summary>
public sealed class AbsenceEditorViewModel : EditorViewModel
{
    private readonly IAbsenceService _service;
    private readonly Guid? _id;

    private Domain.Enums.AbsenceType _type;
    private Domain.Enums.HalfDay _halfDay;
    /// <summary>
    /// Both dates start at today, so a new absence is already a valid one-day period.
    /// </summary>
    private DateTime? _startDate = DateTime.Today;
    private DateTime? _endDate = DateTime.Today;
    private string _note = string.Empty;

    public AbsenceEditorViewModel(IAbsenceService service, IEmployeeService employees, AbsenceDto? absence)
    {
        _service = service;

        // For a new absence the picker receives a null id and a null name.
        Picker = new EmployeePickerViewModel(employees, absence?.EmployeeId, absence?.EmployeeName);

        if (absence is null) return;
        _id = absence.Id;
        _type = absence.Type;
        _startDate = absence.StartDate;
        _endDate = absence.EndDate;
        _halfDay = absence.HalfDay;
        // A null note is stored as empty, so the Note property never returns null.
        _note = absence.Note ?? string.Empty;
    }

    public override string Title => _id is null ? "Nouvelle absence" : "Modifier l'absence";

    public EmployeePickerViewModel Picker { get; }
    public IReadOnlyList<Services.OptionItem<Domain.Enums.AbsenceType>> TypeOptions => Services.Texts.AbsenceTypes;
    public IReadOnlyList<Services.OptionItem<Domain.Enums.HalfDay>> HalfDayOptions => Services.Texts.HalfDays;

    public Guid? EmployeeId => Picker.SelectedId;

    public Domain.Enums.AbsenceType Type
    {
        get => _type;
        // PayText depends on Type, so it is re-raised only when Set reports an actual change.
        set { if (Set(ref _type, value)) OnPropertyChanged(nameof(PayText)); }
    }

    public DateTime? StartDate
    {
        get => _startDate;
        set
        {
            // Set returns false for an unchanged value, and the method then stops without raising
            // notifications.
            if (!Set(ref _startDate, value)) return;
            // Une date de début au-delà de la fin, ou sans fin saisie, ramène la fin à cette date.
            if (value is { } begin && (EndDate is not { } end || end < begin))
                EndDate = begin;
            // These are raised after EndDate may have been moved onto the start date, so both
            // reflect the final pair of dates.
            OnPropertyChanged(nameof(IsSingleDay));
            OnPropertyChanged(nameof(DurationText));
        }
    }

    public DateTime? EndDate
    {
        get => _endDate;
        set
        {
            if (!Set(ref _endDate, value)) return;
            OnPropertyChanged(nameof(IsSingleDay));
            OnPropertyChanged(nameof(DurationText));
        }
    }

    public Domain.Enums.HalfDay HalfDay { get => _halfDay; set => Set(ref _halfDay, value); }

    public string Note { get => _note; set => Set(ref _note, value ?? string.Empty); }

    /// <summary>
    /// Comparing only the date parts means the time of day cannot make one day look like two.
    /// </summary>
    public bool IsSingleDay => StartDate is { } start && EndDate is { } end && start.Date == end.Date;

    public string DurationText
    {
        get
        {
            if (StartDate is not { } start || EndDate is not { } end || end < start) return string.Empty;
            // The count includes both ends: starting on day 3 and ending on day 5 gives (5 − 3) +
            // 1 = 3.
            var calendar = (end.Date - start.Date).Days + 1;
            return $"{calendar} jour(s) calendaire(s) ; les jours de repos et les jours fériés ne sont pas décomptés.";
        }
    }

    /// <summary>
    /// Only PaidLeave and Exceptional are treated as paid; the default arm covers every other type.
    /// </summary>
    public string PayText => Type switch
    {
        Domain.Enums.AbsenceType.PaidLeave or Domain.Enums.AbsenceType.Exceptional
            => "Absence payée : le salaire n'est pas réduit.",
        _ => "Absence non payée : ses jours ouvrés sont retirés du salaire de la période.",
    };

    protected override string? Validate()
    {
        // The checks run in order, and only the first failing message is returned; null means the
        // input is valid.
        if (EmployeeId is null) return "Choisissez le salarié.";
        if (StartDate is null || EndDate is null) return "Saisissez les dates de l'absence.";
        if (EndDate < StartDate) return "La fin est avant le début.";
        return null;
    }

    /// <summary>
    /// The ! operators assume Validate has returned null. HalfDay is sent only for a single day and
    /// is None otherwise. A blank note becomes null, and any other note is trimmed.
    /// </summary>
    protected override Task SaveCoreAsync() => _service.SaveAsync(
        new QuadaNex.Application.Commands.SaveAbsenceCommand(
            _id, EmployeeId!.Value, Type, StartDate!.Value, EndDate!.Value,
            IsSingleDay ? HalfDay : Domain.Enums.HalfDay.None,
            string.IsNullOrWhiteSpace(Note) ? null : Note.Trim()));
}
