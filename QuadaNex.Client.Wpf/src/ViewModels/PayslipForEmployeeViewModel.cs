using System.Windows.Input;
using QuadaNex.Client.Wpf.Services.Interfaces;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Backs the <c>PayslipForEmployeeWindow</c> — a one-column "issue a payslip"
/// dialog that picks an <b>employee</b> for the given period, with an option
/// to copy the previous payslip.
/// </summary>
public sealed class PayslipForEmployeeViewModel : ObservableBase
{
    public PayslipForEmployeeViewModel(IEmployeeService employees, string periodLabel)
    {
        PeriodLabel = periodLabel;

        Picker = new EmployeePickerViewModel(employees, null, null);
        // Confirm's CanExecute reads Picker.SelectedId, which WPF only re-queries on input or an
        // explicit requery; raising it on every picker change keeps the button in step with the
        // selection.
        Picker.PropertyChanged += (_, _) => CommandManager.InvalidateRequerySuggested();

        // Raises true so the window can close with a positive result; the guard keeps EmployeeId
        // non-null whenever this runs.
        ConfirmCommand = new RelayCommand(_ => CloseRequested?.Invoke(this, true),
                                          _ => Picker.SelectedId is not null);
        CancelCommand = new RelayCommand(_ => CloseRequested?.Invoke(this, false));
    }

    public string PeriodLabel { get; }
    public EmployeePickerViewModel Picker { get; }

    /// <summary>
    /// Defaults to copying the previous payslip unless the user opts out.
    /// </summary>
    private bool _copyPrevious = true;
    public bool CopyPrevious
    {
        get => _copyPrevious;
        set => Set(ref _copyPrevious, value);
    }

    public Guid? EmployeeId => Picker.SelectedId;

    public ICommand ConfirmCommand { get; }
    public ICommand CancelCommand { get; }

    public event EventHandler<bool>? CloseRequested;
}
