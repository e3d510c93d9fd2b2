/*
 * Edits one home loan and shows its amortisation schedule live as the user types. The constructor
 * copies an existing loan's values, or keeps the defaults for a new one, and then builds the
 * schedule once. After that, changing the principal, rate, duration or first due date rebuilds it
 * through Recompute. Recompute gets the schedule from a throwaway domain HomeLoan whenever the
 * inputs are in range, and shows an empty list otherwise. Validate repeats the same ranges and
 * also requires an employee. SaveCoreAsync then sends a SaveHomeLoanCommand through the home loan
 * service.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Saisie d'un <see cref="HomeLoanDto"/> : affiche en direct le <b>tableau d'amortissement</b> fondé sur
/// le calcul du domaine (<see cref="Domain.Entities.HomeLoan.Schedule"/>) — il n'est jamais recalculé ici.
/// </summary>
public sealed class HomeLoanEditorViewModel : EditorViewModel
{
    private readonly IHomeLoanService _service;
    private readonly HomeLoanDto? _loan;
    private HomeLoanType _type = HomeLoanType.Standard;
    private decimal _principal;
    private decimal _annualRate;
    private int _months = 240;
    private DateTime? _firstDueDate = DateTime.Today;
    private string _lender = string.Empty;
    private string? _note = string.Empty;
    private IReadOnlyList<HomeLoanInstalment> _schedule = [];

    /// <summary>
    /// The fields are set directly rather than through the setters, so Recompute runs once at the
    /// end instead of after each value. A null loan keeps the defaults: standard type, 240 months,
    /// today as first due date, and a picker with no employee.
    /// </summary>
    public HomeLoanEditorViewModel(IHomeLoanService service, IEmployeeService employees, HomeLoanDto? loan)
    {
        _service = service;
        _loan = loan;
        Picker = new EmployeePickerViewModel(employees, loan?.EmployeeId, loan?.EmployeeName);
        if (loan is not null)
        {
            _type = loan.Type;
            _principal = loan.Principal;
            _annualRate = loan.AnnualRate;
            _months = loan.Months;
            _firstDueDate = loan.FirstDueDate;
            _lender = loan.Lender ?? string.Empty;
            _note = loan.Note ?? string.Empty;
        }
        Recompute();
    }

    public override string Title => _loan is null ? "Nouveau crédit logement" : "Crédit logement de " + _loan.EmployeeName;

    public EmployeePickerViewModel Picker { get; }
    public IReadOnlyList<OptionItem<HomeLoanType>> TypeOptions => Texts.HomeLoanTypes;

    public Guid? EmployeeId => Picker.SelectedId;

    public HomeLoanType Type { get => _type; set => Set(ref _type, value); }

    /// <summary>
    /// Principal, AnnualRate, Months and FirstDueDate rebuild the schedule only when Set reports a
    /// real change. Type, Lender and Note never trigger a rebuild.
    /// </summary>
    public decimal Principal { get => _principal; set { if (Set(ref _principal, value)) Recompute(); } }

    public decimal AnnualRate { get => _annualRate; set { if (Set(ref _annualRate, value)) Recompute(); } }

    public int Months { get => _months; set { if (Set(ref _months, value)) Recompute(); } }

    public DateTime? FirstDueDate { get => _firstDueDate; set { if (Set(ref _firstDueDate, value)) Recompute(); } }

    public string? Lender { get => _lender; set => Set(ref _lender, value ?? string.Empty); }

    public string? Note { get => _note; set => Set(ref _note, value ?? string.Empty); }

    /// <summary>Tableau d'amortissement recalculé à chaque changement.</summary>
    public IReadOnlyList<HomeLoanInstalment> Schedule { get => _schedule; private set => Set(ref _schedule, value); }

    /// <summary>Mensualité et cumuls affichés sous le tableau, le temps de la saisie.</summary>
    public string SummaryText
    {
        get
        {
            // An empty schedule covers both incomplete input and a domain rejection, because
            // Recompute leaves an empty list in either case.
            if (Schedule.Count == 0) return "Saisissez le capital, le taux, la durée et la première échéance : le tableau d'amortissement s'affiche ici.";
            var last = Schedule[^1];
            // The payment comes from the first instalment, the end date from the last one, and the
            // interest total is summed over every instalment.
            return $"Mensualité {Schedule[0].Payment:N2} DH · {Schedule.Count} échéances jusqu'au {last.Date:dd/MM/yyyy} · total des intérêts {Schedule.Sum(i => i.Interest):N2} DH";
        }
    }

    private void Recompute()
    {
        try
        {
            // These bounds match Validate, so an out-of-range value shows no schedule rather than
            // an error. For example, Months 481 or AnnualRate 30.5 gives an empty list.
            if (Principal <= 0 || Months is < 1 or > 480 || AnnualRate is < 0 or > 30 || FirstDueDate is null)
            {
                Schedule = [];
                return;
            }
            // The entity gets fresh Guids and a null lender and note. It exists only to call the
            // domain's Schedule and is never saved.
            var loan = new HomeLoan(Guid.NewGuid(), Guid.NewGuid(), Type, Principal, AnnualRate, Months, FirstDueDate.Value, null, null);
            Schedule = loan.Schedule();
        }
        catch (DomainException)
        {
            Schedule = [];
        }
        finally
        {
            // This runs in finally so SummaryText refreshes on every path, including the early
            // return and the caught DomainException. SummaryText is computed from Schedule, and
            // nothing else raises its change.
            OnPropertyChanged(nameof(SummaryText));
        }
    }

    protected override string? Validate()
    {
        if (EmployeeId is null) return "Choisissez le salarié.";
        if (Principal <= 0) return "Le capital emprunté doit être supérieur à 0.";
        if (AnnualRate is < 0 or > 30) return "Le taux annuel doit être compris entre 0 et 30 %.";
        if (Months is < 1 or > 480) return "La durée doit être comprise entre 1 et 480 mois.";
        return FirstDueDate is null ? "Saisissez la date de la première échéance." : null;
    }

    protected override async Task SaveCoreAsync()
    {
        // EmployeeId and FirstDueDate are read with .Value, and both are non-null only when
        // Validate has returned null. _loan?.Id is null for a new loan. A blank lender or note is
        // sent as null, and any other value is trimmed.
        await _service.SaveAsync(new SaveHomeLoanCommand(
            _loan?.Id, EmployeeId!.Value, Type, Principal, AnnualRate, Months, FirstDueDate!.Value,
            string.IsNullOrWhiteSpace(Lender) ? null : Lender.Trim(),
            string.IsNullOrWhiteSpace(Note) ? null : Note.Trim()));
    }
}
