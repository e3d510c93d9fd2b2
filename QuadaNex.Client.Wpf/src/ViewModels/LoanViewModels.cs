/*
 * Lists loans and advances, optionally for one employee, and edits one of them. LoanListViewModel
 * loads DTOs from ILoanService, wraps each in a LoanItem row and filters rows by text. It hands
 * the base list a LoanEditorViewModel for creating or editing, passing on its optional employee
 * id. The editor copies an existing LoanDto into its own fields, or keeps its defaults for a new
 * loan. It keeps the first deduction no earlier than the grant date and re-raises ScheduleText
 * whenever an input of that preview changes. It then builds a SaveLoanCommand, relying on
 * Validate's checks for the values it forces to non-null.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Commands;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using System.Windows;
using System.Windows.Threading;

namespace QuadaNex.Client.Wpf.ViewModels
{
    public sealed class LoanListViewModel : RecordListViewModel<LoanItem>
    {
        private readonly ILoanService loans;
        private readonly IEmployeeService employees;
        /// <summary>
        /// Optional employee id. It is passed to GetLoansAsync on every load and given to each
        /// editor as the default employee for a new loan.
        /// </summary>
        private readonly Guid? employeeId;

        public LoanListViewModel(
            ILoanService service, IEmployeeService employees, INotificationService notifications,
            ClientAccess access, Guid? employeeId = null)
            : base(notifications, access)
        {
            loans = service;
            this.employees = employees;
            this.employeeId = employeeId;
        }

        public override string Title => "Prêts et avances";
        public override string NewLabel => "Nouveau prêt";
        public override string SearchPlaceholder => "Rechercher un salarié, une nature, un statut…";

        protected override string EmptyText =>
            "Aucun prêt ni avance. Cliquez sur « Nouveau prêt » : ses échéances seront retenues sur les bulletins.";

        protected override async Task<IEnumerable<LoanItem>> LoadItemsAsync()
        {
            var dtos = await loans.GetLoansAsync(employeeId);
            // Each DTO becomes one LoanItem row, which keeps the DTO so that editing and deleting
            // can reach its Id and fields.
            return dtos.Select(l => new LoanItem(l));
        }

        /// <summary>
        /// A row matches when the text is found in the employee name, the type label or the status
        /// label. Amounts and dates are not searched.
        /// </summary>
        protected override bool Matches(LoanItem item, string text) =>
            Contains(item.EmployeeName, text)
            || Contains(item.TypeLabel, text)
            || Contains(item.StatusLabel, text);

        protected override EditorViewModel CreateEditor(LoanItem? item) =>
            new LoanEditorViewModel(loans, employees, item?.Dto, employeeId);

        protected override Task DeleteItemAsync(LoanItem item) => loans.DeleteAsync(item.Dto.Id);

        protected override string Describe(LoanItem item) =>
            $"le prêt de {item.Amount:N2} DH de {item.EmployeeName}";
    }

    public sealed class LoanEditorViewModel : EditorViewModel
    {
        private readonly ILoanService _service;
        private readonly LoanDto? _loan;
        /// <summary>
        /// Defaults for a new loan are a plain loan granted today, repaid over one month from today
        /// by automatic deduction. The constructor overwrites them all when editing.
        /// </summary>
        private LoanType _type = LoanType.Loan;
        private DateTime? _date = DateTime.Today;
        private decimal _amount;
        private int _months = 1;
        private DateTime? _startDate = DateTime.Today;
        private bool _isAutomatic = true;
        private string _note = string.Empty;

        public LoanEditorViewModel(
            ILoanService service, IEmployeeService employees, LoanDto? loan, Guid? defaultEmployeeId = null)
        {
            _service = service;
            _loan = loan;
            // The picker is preselected with the loan's own employee, or else the list's default
            // employee, or nothing.
            Picker = new EmployeePickerViewModel(employees, loan?.EmployeeId ?? defaultEmployeeId, loan?.EmployeeName);
            // A new loan keeps the field defaults above. Only an existing loan copies its stored
            // values.
            if (loan is null) return;

            _type = loan.Type;
            _date = loan.Date;
            _amount = loan.Amount;
            _months = loan.Months;
            _startDate = loan.StartDate;
            _isAutomatic = loan.IsAutomatic;
            // A stored null note becomes an empty string so the Note property is never null.
            _note = loan.Note ?? string.Empty;
        }

        public override string Title =>
            _loan is null ? "Nouveau prêt ou avance" : $"{Texts.Label(_loan.Type)} de {_loan.EmployeeName}";

        public EmployeePickerViewModel Picker { get; }
        public IReadOnlyList<OptionItem<LoanType>> TypeOptions => Texts.LoanTypes;
        public bool IsNew => _loan is null;

        /// <summary>
        /// Les conditions d'un prêt déjà entamé ne se modifient pas (elles font foi de l'échéancier) :
        /// on ne change alors que la date de première retenue.
        /// </summary>
        public bool AreTermsEditable => _loan is null || _loan.Repaid == 0m;

        public Guid? EmployeeId => Picker.SelectedId;

        public LoanType Type { get => _type; set => Set(ref _type, value); }

        public DateTime? Date
        {
            get => _date;
            set
            {
                // Set returns false when the date is unchanged, so the start date is only
                // re-aligned on a real change.
                if (!Set(ref _date, value)) return;

                // Une première retenue absente ou antérieure à l'octroi n'a pas de sens : on la recale dessus.
                if (value is { } date && (StartDate is not { } start || start < date))
                    StartDate = date;
            }
        }

        public decimal Amount
        {
            get => _amount;
            set
            {
                // ScheduleText is computed on read, so each input it uses must raise its change
                // itself for the preview to refresh.
                if (Set(ref _amount, value))
                    OnPropertyChanged(nameof(ScheduleText));
            }
        }

        public int Months
        {
            get => _months;
            set
            {
                if (Set(ref _months, value))
                    OnPropertyChanged(nameof(ScheduleText));
            }
        }

        public DateTime? StartDate
        {
            get => _startDate;
            set
            {
                if (Set(ref _startDate, value))
                    OnPropertyChanged(nameof(ScheduleText));
            }
        }

        public bool IsAutomatic
        {
            get => _isAutomatic;
            set
            {
                if (Set(ref _isAutomatic, value))
                    OnPropertyChanged(nameof(ScheduleText));
            }
        }

        /// <summary>
        /// A null from the binding is stored as an empty string. The trim and the null conversion
        /// happen only when saving.
        /// </summary>
        public string Note { get => _note; set => Set(ref _note, value ?? string.Empty); }

        /// <summary>L'échéancier tel qu'il sera appliqué aux bulletins.</summary>
        public string ScheduleText
        {
            get
            {
                // Until both amount and month count are usable, a prompt is returned instead of a
                // schedule. This also keeps Months from reaching the division below as zero.
                if (Amount <= 0 || Months < 1) return "Saisissez le montant et le nombre de mois.";
                if (!IsAutomatic) return "Retenue manuelle : le montant est saisi sur chaque bulletin, dans « Avance / prêt à retenir ».";

                // The instalment is Amount / Months passed through Money.Round, and last is the
                // month of the final deduction. For example, a start in January with Months = 3
                // gives last = March.
                var installment = Money.Round(Amount / Months);
                var last = StartDate?.AddMonths(Months - 1);
                return Months == 1
                    ? $"Retenue de {Amount:N2} DH sur le bulletin de {StartDate:MMMM yyyy}."
                    : $"{Months} échéances de {installment:N2} DH, de {StartDate:MMMM yyyy} à {last:MMMM yyyy} (la dernière solde l'arrondi).";
            }
        }

        /// <summary>État du remboursement, affiché seulement quand le prêt existe déjà.</summary>
        public string? RepaidText =>
            _loan is null
                ? null
                : $"Déjà remboursé : {_loan.Repaid:N2} DH · reste dû : {_loan.Remaining:N2} DH";

        protected override string? Validate()
        {
            // Checks run in this order, and the first failure is returned as the message. A null
            // result means the form is valid.
            if (EmployeeId is null)
                return "Choisissez le salarié.";
            if (Date is null || StartDate is null)
                return "Saisissez la date d'octroi et la première retenue.";
            if (Amount <= 0)
                return "Le montant doit être supérieur à 0.";
            if (Months is < 1 or > 360)
                return "Le nombre de mois doit être compris entre 1 et 360.";
            // This repeats, as a hard rule, the re-alignment done in the Date setter, since
            // StartDate can still be set earlier by hand.
            if (StartDate < Date)
                return "La première retenue ne peut pas précéder l'octroi.";
            return null;
        }

        /// <summary>
        /// A null id means a new loan. The ! operators rely on Validate having rejected a missing
        /// employee or missing dates. A blank note is sent as null and any other note is trimmed.
        /// </summary>
        protected override async Task SaveCoreAsync() =>
            await _service.SaveAsync(new SaveLoanCommand(
                _loan?.Id,
                EmployeeId!.Value,
                Type,
                Date!.Value,
                Amount,
                Months,
                StartDate!.Value,
                IsAutomatic,
                string.IsNullOrWhiteSpace(Note) ? null : Note.Trim()));
    }
}
