using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Notifications;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Liste de référence : chargement, recherche textuelle, édition modale,
/// suppression confirmée, actualisation au retour.
/// </summary>
/// <typeparam name="TItem">Type des enregistrements.</typeparam>
public abstract class RecordListViewModel<TItem> : ObservableBase
    where TItem : class
{
    private string _searchText = string.Empty;
    private TItem? _selected;
    private bool _isBusy;
    private bool _isLoading = true;

    /// <summary>Titre de la page.</summary>
    public abstract string Title { get; }

    /// <summary>Libellé du bouton de création.</summary>
    public abstract string NewLabel { get; }

    /// <summary>Repère affiché dans la boîte de recherche vide.</summary>
    public abstract string SearchPlaceholder { get; }

    /// <summary>Message affiché quand la liste ne contient aucun enregistrement.</summary>
    protected abstract string EmptyText { get; }

    /// <summary>Chargement des enregistrements.</summary>
    protected abstract Task<IEnumerable<TItem>> LoadItemsAsync();

    /// <summary>Vrai quand l'enregistrement correspond au texte recherché.</summary>
    protected abstract bool Matches(TItem item, string text);

    /// <summary>Éditeur d'un enregistrement, ou d'un nouveau quand <paramref name="item"/> est null.</summary>
    protected abstract EditorViewModel CreateEditor(TItem? item);

    /// <summary>Suppression serveur de l'enregistrement.</summary>
    protected abstract Task DeleteItemAsync(TItem item);

    /// <summary>Désignation de l'enregistrement dans la demande de confirmation.</summary>
    protected abstract string Describe(TItem item);

    /// <summary>Enregistrements chargés.</summary>
    public ObservableCollection<TItem> Items { get; } = new();

    /// <summary>
    /// Takes the notification service and the access rights; the write and delete rights are read
    /// here and drive which commands can run.
    /// </summary>
    protected RecordListViewModel(INotificationService notifications, ClientAccess access)
    {
        Notifications = notifications;
        ItemsView = CollectionViewSource.GetDefaultView(Items);
        // The search text is trimmed before matching, and a blank search shows every record.
        ItemsView.Filter = item =>
            string.IsNullOrWhiteSpace(SearchText) || Matches((TItem)item, SearchText.Trim());

        // The write right is read only once, when the list is built, so a change of rights needs a
        // new list to show in the commands.
        bool canModify = access.Can(SecurityModule.Payroll, AccessRight.Modify);

        RefreshCommand = new RelayCommand(async _ => await LoadAsync(), _ => !_isBusy);
        NewCommand = new RelayCommand(async _ => await EditAsync(null), _ => !_isBusy && canModify);
        OpenCommand = new RelayCommand(
            async _ =>
            {
                if (Selected is { } item)
                {
                    await EditAsync(item);
                }
            },
            _ => !_isBusy && Selected is not null);
        // The delete right is checked again each time the command is queried, unlike the write
        // right above.
        DeleteCommand = new RelayCommand(
            async _ => await DeleteAsync(),
            _ => !_isBusy && Selected is not null && access.Can(SecurityModule.Payroll, AccessRight.Delete));
        ClearSearchCommand = new RelayCommand(_ => SearchText = string.Empty);

        // Loading starts without being awaited, and its failures are reported by LoadAsync itself;
        // IsLoading starts true so no empty message shows before this load ends.
        _ = LoadAsync();
    }

    /// <summary>Ouverture modale d'un éditeur ; vrai quand il a été enregistré.</summary>
    public Func<EditorViewModel, bool>? ShowEditor { get; set; }

    /// <summary>Demande de confirmation (message, titre).</summary>
    public Func<string, string, bool>? Confirm { get; set; }

    /// <summary>Rubrique de la page.</summary>
    public string Caption => "Paie";

    /// <summary>Vue filtrée des enregistrements.</summary>
    public ICollectionView ItemsView { get; }

    /// <summary>Texte recherché.</summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            // When the value is unchanged, the view is not refreshed and nothing is raised.
            if (!Set(ref _searchText, value ?? string.Empty))
            {
                return;
            }

            ItemsView.Refresh();
            OnListChanged();
        }
    }

    /// <summary>Enregistrement sélectionné.</summary>
    public TItem? Selected
    {
        get => _selected;
        set
        {
            if (Set(ref _selected, value))
            {
                // Open and Delete depend on Selected, so WPF must query their CanExecute again.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>Vrai pendant le chargement de la liste.</summary>
    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            if (Set(ref _isLoading, value))
            {
                OnListChanged();
            }
        }
    }

    /// <summary>Nombre d'enregistrements affichés, rapporté au total quand un filtre s'applique.</summary>
    public string CountLabel
    {
        get
        {
            // Counts the rows that pass the filter; with 3 of 10 shown the label reads "3 / 10",
            // and with none filtered out it reads "10".
            int shown = ItemsView.Cast<object>().Count();
            return shown != Items.Count ? $"{shown} / {Items.Count}" : $"{shown}";
        }
    }

    /// <summary>Message de liste vide, null quand des enregistrements sont affichés.</summary>
    public string? EmptyMessage
    {
        get
        {
            if (IsLoading)
            {
                return null;
            }

            // An empty source gets the page's own text, while an empty filtered view gets the
            // search message.
            if (Items.Count == 0)
            {
                return EmptyText;
            }

            return ItemsView.IsEmpty ? "Aucun résultat pour cette recherche." : null;
        }
    }

    public ICommand RefreshCommand { get; }

    public ICommand NewCommand { get; }

    public ICommand OpenCommand { get; }

    public ICommand DeleteCommand { get; }

    public ICommand ClearSearchCommand { get; }

    protected INotificationService Notifications { get; }

    /// <summary>Recherche sans distinction de casse, fausse sur une valeur nulle.</summary>
    protected static bool Contains(string? value, string text) =>
        value?.Contains(text, StringComparison.CurrentCultureIgnoreCase) ?? false;

    private async Task LoadAsync()
    {
        // Le premier chargement part du constructeur de base : on rend d'abord la main, pour que
        // le constructeur dérivé ait affecté les services dont LoadItemsAsync se sert.
        await Task.Yield();
        IsLoading = true;
        try
        {
            IEnumerable<TItem> items = await LoadItemsAsync();
            // The list is cleared only after the load succeeds, so a failed refresh keeps the rows
            // already shown.
            Items.Clear();
            foreach (TItem item in items)
            {
                Items.Add(item);
            }
        }
        catch (Exception exception)
        {
            Notifications.Error("La liste n'a pas pu être chargée : " + exception.GetBaseException().Message, Title);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task EditAsync(TItem? item)
    {
        // A missing ShowEditor counts as not saved, so the list is not reloaded.
        if (ShowEditor?.Invoke(CreateEditor(item)) ?? false)
        {
            await LoadAsync();
        }
    }

    private async Task DeleteAsync()
    {
        if (Selected is not { } item)
        {
            return;
        }

        // A missing Confirm, or a refusal, cancels the delete.
        if (Confirm?.Invoke("Supprimer " + Describe(item) + " ?", Title) != true)
        {
            return;
        }

        // _isBusy has no notifying property, so the commands are told to query again by hand both
        // here and in finally.
        _isBusy = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            await DeleteItemAsync(item);
            Notifications.Success("Supprimé.", Title);
        }
        catch (Exception exception)
        {
            Notifications.Error("La suppression a échoué : " + exception.GetBaseException().Message, Title);
        }
        finally
        {
            _isBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }

        // The list is reloaded even when the delete fails, so it shows the server's state.
        await LoadAsync();
    }

    private void OnListChanged()
    {
        OnPropertyChanged(nameof(CountLabel));
        OnPropertyChanged(nameof(EmptyMessage));
    }
}
