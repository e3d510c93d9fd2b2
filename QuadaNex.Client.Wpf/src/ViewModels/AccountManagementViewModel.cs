/*
 * Edits user accounts and the module rights each account has per company. InitializeAsync builds
 * one CompanyPermissionRow per company, loads the account list and resets the form to a blank new
 * user. Choosing an account runs Load, which copies its fields and its per-company rights into the
 * form. SaveAsync sends the form and the rights of allowed companies to the account service,
 * reloads the list and selects the saved account again. A shared busy flag, changed only through
 * SetBusy, turns off editing and the commands while a service call runs, and SearchText filters
 * the list word by word.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Gestion des utilisateurs et des permissions par société/module.</summary>
public sealed class AccountManagementViewModel : INotifyPropertyChanged
{
    private readonly IAccountService _accounts;
    private readonly IWorkspaceService _workspace;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Account shown in the form; null means the form describes a new user, which drives both
    /// header texts.
    /// </summary>
    private AccountDto? _selected;
    private bool _busy;
    private bool _isAdmin;
    /// <summary>
    /// Id of the account being edited, set by Load; null makes SaveAsync create an account and
    /// disables the reset command.
    /// </summary>
    private Guid? _id;
    private string _searchText = string.Empty;
    public event PropertyChangedEventHandler? PropertyChanged;

    public ObservableCollection<AccountDto> Accounts { get; } = [];
    public ObservableCollection<CompanyPermissionRow> Companies { get; } = [];
    public ICollectionView AccountsView { get; }
    public RelayCommand NewCommand { get; }
    public RelayCommand SaveCommand { get; }
    public RelayCommand ResetPasswordCommand { get; }
    public RelayCommand GrantAllRightsCommand { get; }
    public RelayCommand GrantReadOnlyCommand { get; }
    public RelayCommand ClearRightsCommand { get; }
    public RelayCommand ClearSearchCommand { get; }
    /// <summary>
    /// The form fields raise no notification of their own; Load refreshes all of them at once with
    /// an empty property name.
    /// </summary>
    public string UserName { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public bool IsAdmin
    {
        get => _isAdmin;
        set
        {
            if (_isAdmin == value)
            {
                return;
            }

            _isAdmin = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAdmin)));
        }
    }
    public bool IsActive { get; set; } = true;
    public bool CanEdit => !_busy;
    public bool IsNew => _id is null;
    public string HeaderTitle => _selected?.DisplayName ?? "Nouvel utilisateur";
    public string HeaderSubtitle =>
        _selected is null
            ? "Le mot de passe initial est 123456 : l'utilisateur le change depuis Dossier › Changer mon mot de passe."
            : "Identifiant : " + _selected.UserName;

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText == value)
            {
                return;
            }

            _searchText = value ?? string.Empty;
            // Refresh reruns Matches on every account, so the filtered view follows each change of
            // the text.
            AccountsView.Refresh();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SearchText)));
        }
    }

    public AccountDto? SelectedAccount
    {
        get => _selected;
        set
        {
            // There is no equality check, so setting the same account again still reloads the form
            // over any unsaved edits.
            _selected = value;
            Load(value);
        }
    }

    public AccountManagementViewModel(IAccountService accounts, IWorkspaceService workspace, INotificationService notifications)
    {
        _accounts = accounts;
        _workspace = workspace;
        _notifications = notifications;
        AccountsView = CollectionViewSource.GetDefaultView(Accounts);
        AccountsView.Filter = Matches;
        NewCommand = new RelayCommand(_ =>
        {
            // The selection is cleared before Load so that HeaderTitle and HeaderSubtitle fall
            // back to their new-user text.
            _selected = null;
            Load(null);
        }, _ => !_busy);
        SaveCommand = new RelayCommand(async _ => await SaveAsync(), _ => !_busy);
        // Reset needs a stored account, because ResetAsync dereferences _id.
        ResetPasswordCommand = new RelayCommand(async _ => await ResetAsync(), _ => !_busy && _id.HasValue);
        ClearSearchCommand = new RelayCommand(_ => SearchText = string.Empty);
        // These three commands receive a CompanyPermissionRow as parameter and run only for a
        // company marked Allowed.
        GrantAllRightsCommand = new RelayCommand(row => ((CompanyPermissionRow)row!).ApplyRights(ModulePermissionRow.FullAccess), row => !_busy && row is CompanyPermissionRow c && c.Allowed);
        GrantReadOnlyCommand = new RelayCommand(row => ((CompanyPermissionRow)row!).ApplyRights(AccessRight.Read), row => !_busy && row is CompanyPermissionRow c && c.Allowed);
        ClearRightsCommand = new RelayCommand(row => ((CompanyPermissionRow)row!).ApplyRights(AccessRight.None), row => !_busy && row is CompanyPermissionRow c && c.Allowed);
    }

    private bool Matches(object item)
    {
        if (item is not AccountDto account)
        {
            return false;
        }
        // A blank search shows every account; otherwise each space-separated word must occur in
        // the user name, full name or email, ignoring case. For example, "dupont gmail" needs both
        // words to be found, in any of those fields.
        return string.IsNullOrWhiteSpace(_searchText) || _searchText.Split(' ', StringSplitOptions.RemoveEmptyEntries).All(word =>
            account.UserName.Contains(word, StringComparison.CurrentCultureIgnoreCase)
            || (account.FullName?.Contains(word, StringComparison.CurrentCultureIgnoreCase) ?? false)
            || (account.Email?.Contains(word, StringComparison.CurrentCultureIgnoreCase) ?? false));
    }

    public async Task InitializeAsync()
    {
        SetBusy(true);
        try
        {
            foreach (CompanyDto company in await _workspace.GetCompaniesAsync())
                Companies.Add(new CompanyPermissionRow(company.Id, company.Name));
            await RefreshAsync();
            // The form is reset only after the company rows exist, so every row gets cleared.
            Load(null);
        }
        catch (Exception exception) { _notifications.Error(exception.GetBaseException().Message, "Utilisateurs"); }
        finally { SetBusy(false); }
    }

    private void Load(AccountDto? account)
    {
        _id = account?.Id;
        UserName = account?.UserName ?? string.Empty;
        FullName = account?.FullName ?? string.Empty;
        Email = account?.Email ?? string.Empty;
        Phone = account?.Phone ?? string.Empty;
        // The field is written directly; the empty-name notification at the end of Load refreshes
        // IsAdmin with everything else.
        _isAdmin = account?.IsAdmin ?? false;
        IsActive = account?.IsActive ?? true;
        foreach (CompanyPermissionRow company in Companies)
            company.Load(account?.Companies.FirstOrDefault(c => c.CompanyId == company.Id));
        // An empty property name tells WPF bindings that every property changed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }

    private async Task SaveAsync()
    {
        // This check runs before busy is set, so a missing identifier leaves the state untouched.
        if (string.IsNullOrWhiteSpace(UserName))
        {
            _notifications.Warning("Saisissez l'identifiant de l'utilisateur.", "Utilisateurs");
            return;
        }
        SetBusy(true);
        try
        {
            // Only allowed companies are sent, each one with every module row and its current
            // rights.
            var rights = Companies.Where(c => c.Allowed).Select(c => new CompanyAccess(
                c.Id, c.Modules.Select(m => new ModuleAccess(m.Module, m.Rights)).ToArray())).ToArray();
            AccountDto saved = await _accounts.SaveAsync(new SaveAccountRequest(_id, UserName, IsAdmin, IsActive, rights, FullName, Email, Phone));
            // This is read before the selection below, because Load then sets _id to the saved id.
            bool wasNew = _id is null;
            await RefreshAsync();
            // First throws if the reloaded list lacks the saved id; the catch reports it as an
            // error notification.
            SelectedAccount = Accounts.First(a => a.Id == saved.Id);
            _notifications.Success(wasNew ? "Utilisateur créé. Son mot de passe initial est 123456." : "Utilisateur enregistré.", "Utilisateurs");
        }
        catch (Exception exception) { _notifications.Error(exception.GetBaseException().Message, "Utilisateurs"); }
        finally { SetBusy(false); }
    }

    private async Task ResetAsync()
    {
        // No is the default button, and any answer other than Yes returns before busy is set.
        if (MessageBox.Show("Réinitialiser le mot de passe de cet utilisateur à 123456 ? Ses sessions seront fermées.", "Utilisateurs",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            return;
        SetBusy(true);
        try { await _accounts.ResetPasswordAsync(_id!.Value); _notifications.Success("Mot de passe réinitialisé à 123456.", "Utilisateurs"); }
        catch (Exception exception) { _notifications.Error(exception.GetBaseException().Message, "Utilisateurs"); }
        finally { SetBusy(false); }
    }

    private async Task RefreshAsync()
    {
        var accounts = await _accounts.ListAsync();
        // The collection is cleared and refilled in place, so AccountsView and its filter stay
        // attached to it.
        Accounts.Clear();
        foreach (AccountDto account in accounts)
            Accounts.Add(account);
    }

    private void SetBusy(bool value)
    {
        _busy = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanEdit)));
        // This asks WPF to re-evaluate CanExecute, so that commands reading _busy update.
        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
    }
}
