/*
 * Loads the payroll journal accounts from the parameters service as a fixed set of rows that the
 * user can edit but not add to or delete from. Each row's account is limited to 30 characters.
 * Saving sends every row's key and account together in a single command, whichever row triggered
 * the save. An initialize command asks the service to fill in accounts that are still empty. It
 * runs only when there are no unsaved edits, and then reloads the list through the refresh
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using QuadaNex.Application.Commands;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Domain.Enums;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>Comptes du journal de paie (§I) — une liste fixe éditable, sans ajout ni suppression.</summary>
public sealed class AccountListViewModel : EditableListViewModel<AccountRow>
{
    /// <summary>
    /// Shared by loading, saving and initialization.
    /// </summary>
    private readonly IParametersService _service;
    private ICommand? _initializeCommand;

    public AccountListViewModel(IParametersService service, INotificationService notifications, ClientAccess access)
        : base(notifications, access)
    {
        _service = service;
    }

    public override string Title => "Comptes du journal";

    public override string Subtitle => "Comptes du journal de paie : charges (salaires, cotisations "
        + "patronales) et dettes (net à payer, CNSS, IR…). Les comptes des indemnités et des "
        + "organismes se règlent sur leur fiche.";

    /// <summary>
    /// The add action is hidden, matching CreateRow below, which throws on any call.
    /// </summary>
    public override bool ShowsAdd => false;

    /// <summary>Remplit les comptes encore vides avec des comptes généraux usuels.</summary>
    public ICommand InitializeCommand => _initializeCommand ??= new RelayCommand(
        async _ => await InitializeAsync(), _ => CanModify);

    protected override AccountRow CreateRow() =>
        throw new NotSupportedException("The accounts of the journal are a fixed list.");

    protected override async Task<IEnumerable<AccountRow>> LoadRowsAsync() =>
        (await _service.GetAccountingAccountsAsync()).Select(AccountRow.From);

    /// <summary>
    /// The length is measured after trimming, so a 31-character value whose last character is a
    /// space still passes, and an empty account passes too.
    /// </summary>
    protected override string? Check(AccountRow row) =>
        row.Account.Trim().Length <= 30 ? null : $"« {row.Label} » : un compte est limité à 30 caractères.";

    /// <summary>
    /// The row argument is not used: all current rows are sent as one key-to-account dictionary, so
    /// pending values of other rows go out as well, and two rows with the same key would make
    /// ToDictionary throw.
    /// </summary>
    protected override Task SaveRowAsync(AccountRow row) =>
        _service.SaveAccountingAccountsAsync(new SaveAccountingAccountsCommand(
            Rows.ToDictionary(r => r.Key, r => r.Account)));

    // Les comptes du journal sont une liste fixe : ni ajout ni suppression. Un refus, et non false,
    // qui annoncerait un compte désactivé parce que des bulletins l'emploient.
    protected override Task<bool> DeleteRowAsync(AccountRow row) =>
        throw new NotSupportedException("Les comptes du journal sont une liste fixe.");

    protected override string Describe(AccountRow row) => row.Label;

    /// <summary>
    /// Pending edits would be lost when the list is reloaded after initialization, so the method
    /// stops with a warning if there are any.
    /// </summary>
    private async Task InitializeAsync()
    {
        if (HasChanges)
        {
            Notifications.Warning("Enregistrez d'abord les modifications en cours.", Title);
            return;
        }

        try
        {
            var count = await _service.InitializeAccountingAccountsAsync();
            // A count of zero means the service filled in nothing, because every proposed account
            // already had a value.
            Notifications.Success(count == 0
                ? "Tous les comptes proposés sont déjà renseignés."
                : $"{count} compte(s) renseigné(s). Vérifiez-les avec votre plan comptable ; l'arrondi du "
                  + "net et la contrepartie des avantages en nature restent à saisir.", Title);
            // Reloads the rows so the values the service filled in become visible.
            RefreshCommand.Execute(null);
        }
        catch (Exception ex)
        {
            // The innermost exception's message is shown, not the wrapper's.
            Notifications.Error("Les comptes n'ont pas pu être chargés : " + ex.GetBaseException().Message, Title);
        }
    }
}
