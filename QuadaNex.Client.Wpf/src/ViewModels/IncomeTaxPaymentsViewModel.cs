/*
 * Lets the user record the monthly income tax payments of an exercice. The server provides each
 * month's withheld amount, and each month becomes an IncomeTaxPaymentRow. The user types a payment
 * date, amounts, method and receipt number; every edit marks the row dirty and refreshes its
 * Status. Choosing an exercice reloads the rows. Fill proposes the withheld amount for unpaid
 * months. Save sends each dirty row one at a time: a row with no date and no amount is deleted,
 * and any other row is saved. It then reloads all rows and reports a summary notification.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Domain.Enums;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Ligne de versement d'IR : le mois retenu sur les bulletins validés, et le reçu de paiement à saisir.</summary>
public sealed class IncomeTaxPaymentRow : ObservableBase
{
    private DateTime? _paymentDate;
    private decimal _principal;
    private decimal _penalty;
    private decimal _surcharge;
    private PaymentMethod _method = PaymentMethod.Transfer;
    private string _receiptNumber = string.Empty;

    /// <summary>
    /// The fields are set directly, so a freshly loaded row starts with IsDirty false. The label is
    /// the French month name followed by the year; for example, Month 3 gives "mars". A missing
    /// Method falls back to Transfer.
    /// </summary>
    public IncomeTaxPaymentRow(IncomeTaxPaymentDto dto)
    {
        Id = dto.Id;
        ExerciceId = dto.ExerciceId;
        Month = dto.Month;
        Label = CultureInfo.GetCultureInfo("fr-FR").DateTimeFormat.GetMonthName(dto.Month) + " " + dto.Year;
        Withheld = dto.Withheld;
        _paymentDate = dto.PaymentDate;
        _principal = dto.Principal;
        _penalty = dto.Penalty;
        _surcharge = dto.Surcharge;
        _method = dto.Method ?? _method;
        _receiptNumber = dto.ReceiptNumber ?? string.Empty;
    }

    public Guid? Id { get; }
    public Guid ExerciceId { get; }
    public int Month { get; }
    public string Label { get; }
    public decimal Withheld { get; }
    /// <summary>
    /// Edit sets this flag on every change and never clears it. After a save, the reload replaces
    /// the rows with fresh ones.
    /// </summary>
    public bool IsDirty { get; private set; }

    public DateTime? PaymentDate { get => _paymentDate; set => Edit(ref _paymentDate, value); }
    /// <summary>
    /// The amount setters also raise Total, because it is computed from the three amounts.
    /// </summary>
    public decimal Principal { get => _principal; set { if (Edit(ref _principal, value)) OnPropertyChanged(nameof(Total)); } }
    public decimal Penalty { get => _penalty; set { if (Edit(ref _penalty, value)) OnPropertyChanged(nameof(Total)); } }
    public decimal Surcharge { get => _surcharge; set { if (Edit(ref _surcharge, value)) OnPropertyChanged(nameof(Total)); } }
    public PaymentMethod Method { get => _method; set => Edit(ref _method, value); }
    public string ReceiptNumber { get => _receiptNumber; set => Edit(ref _receiptNumber, value ?? string.Empty); }
    public decimal Total => Principal + Penalty + Surcharge;

    /// <summary>Un versement est enregistré pour le mois : un montant et une date (la règle de <see cref="Status"/>).</summary>
    public bool HasPayment => Total > 0 && PaymentDate is not null;

    /// <summary>État du mois vis-à-vis du reçu : écart mis en évidence quand le versement diffère de la retenue.</summary>
    public string Status
    {
        get
        {
            // With no amount or no date, a month that had IR withheld shows "À payer", and a month
            // without withholding shows nothing.
            if (Total <= 0 || PaymentDate is null) return Withheld > 0 ? "À payer" : string.Empty;
            // Only Principal is compared with Withheld, so penalties and surcharges never create a
            // gap. For example, Withheld 1200 and Principal 1150 shows a gap of -50 with two
            // decimals in French format.
            return Principal == Withheld ? "Payé" : "Payé (écart de " + (Principal - Withheld).ToString("N2", CultureInfo.GetCultureInfo("fr-FR")) + ")";
        }
    }

    /// <summary>
    /// CallerMemberName passes the calling property's name to Set, so the notification names that
    /// property. On a real change the row is marked dirty and Status is refreshed, because Status
    /// depends on the edited fields. The returned flag lets the amount setters raise Total only
    /// when a value actually changed.
    /// </summary>
    private bool Edit<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        if (!Set(ref field, value, name)) return false;
        IsDirty = true;
        OnPropertyChanged(nameof(Status));
        return true;
    }
}

/// <summary>
/// Versements mensuels d'IR d'un exercice : l'IR retenu sur les bulletins <b>validés</b> d'un mois se verse
/// à l'administration fiscale, et le reçu de paiement alimente la déclaration annuelle (état 9421).
/// </summary>
public sealed class IncomeTaxPaymentsViewModel : ObservableBase
{
    private readonly IExerciceService _exercices;
    private readonly IDeclarationService _declarations;
    private readonly INotificationService _notifications;
    private ExerciceDto? _exercice;
    private bool _isBusy;

    public ObservableCollection<ExerciceDto> Exercices { get; } = [];
    public ObservableCollection<IncomeTaxPaymentRow> Rows { get; } = [];

    public IncomeTaxPaymentsViewModel(IExerciceService exercices, IDeclarationService declarations, INotificationService notifications)
    {
        _exercices = exercices;
        _declarations = declarations;
        _notifications = notifications;
        // Save needs an idle state and a selected exercice. Fill needs at least one month with
        // withholding but no recorded payment.
        SaveCommand = new RelayCommand(async _ => await SaveAsync(), _ => !_isBusy && Exercice is not null);
        FillCommand = new RelayCommand(_ => Fill(), _ => !_isBusy && Rows.Any(r => !r.HasPayment && r.Withheld > 0));
        _ = LoadExercicesAsync();
    }

    public string Title => "Versements de l'IR (reçus mensuels)";
    public string Hint => "L'IR retenu sur les bulletins validés d'un mois se verse à l'administration fiscale : saisissez ici la date, les montants et le n° de quittance. Ces versements figurent dans la déclaration annuelle (état 9421).";
    public IReadOnlyList<OptionItem<PaymentMethod>> Methods => Texts.PaymentMethods;

    public System.Windows.Input.ICommand SaveCommand { get; }
    public System.Windows.Input.ICommand FillCommand { get; }

    public ExerciceDto? Exercice
    {
        get => _exercice;
        set
        {
            if (!Set(ref _exercice, value)) return;
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            // Rows for the new exercice load without being awaited; LoadRowsAsync reports its own
            // errors.
            _ = LoadRowsAsync();
        }
    }

    /// <summary>Récapitulatif affiché sous la grille : total retenu, total versé et part de pénalités.</summary>
    public string Totals => Rows.Count == 0 ? string.Empty : $"IR retenu {Rows.Sum(r => r.Withheld).ToString("N2", CultureInfo.GetCultureInfo("fr-FR"))} DH · versé {Rows.Sum(r => r.Total).ToString("N2", CultureInfo.GetCultureInfo("fr-FR"))} DH (dont pénalités et majorations {Rows.Sum(r => r.Penalty + r.Surcharge).ToString("N2", CultureInfo.GetCultureInfo("fr-FR"))} DH)";

    private async Task LoadExercicesAsync()
    {
        try
        {
            foreach (var exercice in await _exercices.GetExercicesAsync()) Exercices.Add(exercice);
            // Selects the first open exercice, or else the first one in the order the service
            // returned.
            Exercice = Exercices.FirstOrDefault(e => e.IsOpen) ?? Exercices.FirstOrDefault();
        }
        catch (Exception ex)
        {
            _notifications.Error("Les exercices n'ont pas pu être chargés : " + ex.GetBaseException().Message, Title);
        }
    }

    private async Task LoadRowsAsync()
    {
        if (Exercice is not { } exercice) return;
        try
        {
            var dtos = await _declarations.GetIncomeTaxPaymentsAsync(exercice.Id);
            // Rows are replaced only after the fetch succeeds, so a failure leaves the previous
            // grid in place. Totals is computed, so it is raised here.
            Rows.Clear();
            foreach (var dto in dtos) Rows.Add(new IncomeTaxPaymentRow(dto));
            OnPropertyChanged(nameof(Totals));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        catch (Exception ex)
        {
            _notifications.Error("Les versements n'ont pas pu être chargés : " + ex.GetBaseException().Message, Title);
        }
    }

    /// <summary>Pré-remplit, mois non payé par mois non payé, le versement au montant de l'IR retenu (modifiable).</summary>
    private void Fill()
    {
        // The Principal == 0 test keeps any amount already typed. Assigning through the setter
        // marks the row dirty. For example, Withheld 800 with no principal and no date becomes
        // Principal 800, but it is still not a payment until a date is entered, so saving it as is
        // reports that the date is required.
        foreach (var row in Rows.Where(r => !r.HasPayment && r.Withheld > 0 && r.Principal == 0)) row.Principal = row.Withheld;
        OnPropertyChanged(nameof(Totals));
    }

    private async Task SaveAsync()
    {
        PendingEdits.Commit();
        // _isBusy disables both commands for the length of the save.
        _isBusy = true;
        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        var saved = 0;
        var removed = 0;
        var problems = new List<string>();
        try
        {
            // Each dirty row has its own try, so one failure is recorded and the remaining rows
            // are still sent.
            foreach (var row in Rows.Where(r => r.IsDirty))
            {
                try
                {
                    // A row with neither a date nor an amount means "remove". It is deleted only
                    // if it was saved before and has an Id; otherwise nothing is sent.
                    if (row.PaymentDate is null && row.Total == 0)
                    {
                        // Tout effacé : on retire le versement déjà enregistré.
                        if (row.Id is { } id) { await _declarations.DeleteIncomeTaxPaymentAsync(id); removed++; }
                        continue;
                    }
                    if (row.PaymentDate is null) { problems.Add($"{row.Label} : la date du versement est obligatoire."); continue; }
                    // The command identifies the payment by exercice and month, not by the row's
                    // Id.
                    await _declarations.SaveIncomeTaxPaymentAsync(new QuadaNex.Application.Commands.SaveIncomeTaxPaymentCommand(
                        row.ExerciceId, row.Month, row.PaymentDate.Value, row.Principal, row.Penalty, row.Surcharge, row.Method,
                        string.IsNullOrWhiteSpace(row.ReceiptNumber) ? null : row.ReceiptNumber));
                    saved++;
                }
                catch (Exception ex) { problems.Add($"{row.Label} : " + ex.GetBaseException().Message); }
            }
            // The reload replaces every row, which clears the dirty flags and also discards what
            // was typed in refused rows.
            await LoadRowsAsync();
            // The warning lists at most the first four problems and stays for 12 seconds. "Rien à
            // enregistrer" appears only when there were no problems and nothing was saved or
            // removed. Otherwise a success message gives the saved count, plus removals when there
            // were any.
            if (problems.Count > 0) _notifications.Warning($"{saved} versement(s) enregistré(s), {problems.Count} refusé(s) :\n{string.Join('\n', problems.Take(4))}", Title, TimeSpan.FromSeconds(12));
            else if (saved + removed == 0) _notifications.Information("Rien à enregistrer.", Title);
            else _notifications.Success($"{saved} versement(s) enregistré(s){(removed > 0 ? $", {removed} supprimé(s)" : string.Empty)}.", Title);
        }
        finally
        {
            // This is in finally so the commands are re-enabled even if the reload or a
            // notification throws.
            _isBusy = false;
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
