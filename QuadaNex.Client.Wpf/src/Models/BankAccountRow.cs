using System;
using QuadaNex.Client.Wpf.ViewModels;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Ligne éditable d'un compte bancaire du dossier dans l'écran Sociétés.
/// </summary>
public sealed class BankAccountRow : ObservableBase
{
    private bool _isPayrollAccount;

    /// <summary>Déclenchée quand cette ligne devient le compte de virement de la paie, pour que l'écran en fasse
    /// l'unique compte marqué (un seul à la fois).</summary>
    public Action<BankAccountRow>? PayrollChosen { get; set; }

    /// <summary>
    /// The callback runs only on an actual change to true, so setting an unchanged value, or
    /// clearing the flag, never calls it.
    /// </summary>
    public bool IsPayrollAccount
    {
        get => _isPayrollAccount;
        set
        {
            if (!Set(ref _isPayrollAccount, value)) return;
            if (value) PayrollChosen?.Invoke(this);
        }
    }

    public string Label { get; set; } = string.Empty;

    public string BankName { get; set; } = string.Empty;

    public string Agency { get; set; } = string.Empty;

    public string AccountNumber { get; set; } = string.Empty;

    public string Iban { get; set; } = string.Empty;

    public string Swift { get; set; } = string.Empty;

    /// <summary>
    /// Writes the backing field directly so that loading a row does not fire PayrollChosen.
    /// </summary>
    public static BankAccountRow From(CompanyBankAccount account) => new()
    {
        Label = account.Label,
        BankName = account.BankName,
        Agency = account.Agency ?? string.Empty,
        AccountNumber = account.AccountNumber,
        Iban = account.Iban ?? string.Empty,
        Swift = account.Swift ?? string.Empty,
        _isPayrollAccount = account.IsPayrollAccount,
    };

    /// <summary>
    /// Empty strings are passed on as they are; they are not turned back into null for Agency, Iban
    /// or Swift.
    /// </summary>
    public CompanyBankAccount ToAccount() => new(Label, BankName, Agency, AccountNumber, Iban, Swift, IsPayrollAccount);
}
