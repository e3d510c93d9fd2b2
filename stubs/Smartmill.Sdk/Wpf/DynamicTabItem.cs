// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Smartmill.Sdk.Wpf.Utils;

/// <summary>
/// Un onglet de la fenêtre principale : sa clé, son titre, sa vue. Il se retire lui-même de la collection
/// qui l'a reçu par <c>DynamicTabHelper.AddOrSelect</c>.
/// </summary>
public sealed class DynamicTabItem : ObservableBase
{
    private readonly ObservableCollection<DynamicTabItem> _owner;
    private string _tabKey;
    private string _tabTitle;

    internal DynamicTabItem(ObservableCollection<DynamicTabItem> owner, UserControl content, string title, string key,
        bool canClose, string? iconPath)
    {
        _owner = owner;
        Content = content;
        _tabTitle = title;
        _tabKey = key;
        CanClose = canClose;
        IconPath = iconPath;
        CloseCommand = new RelayCommand(async _ => await Close(askForSave: true), _ => CanClose);
    }

    /// <summary>La clé qui retrouve l'onglet déjà ouvert.</summary>
    public string TabKey { get => _tabKey; set => Set(ref _tabKey, value); }

    /// <summary>L'intitulé affiché sur l'onglet.</summary>
    public string TabTitle { get => _tabTitle; set => Set(ref _tabTitle, value); }

    /// <summary>La vue affichée dans l'onglet.</summary>
    public UserControl Content { get; }

    public bool CanClose { get; }

    public string? IconPath { get; }

    /// <summary>Le ✕ de l'onglet.</summary>
    public ICommand CloseCommand { get; }

    /// <summary>Ferme l'onglet ; avec <paramref name="askForSave"/>, demande d'abord confirmation, car les
    /// modifications non enregistrées de la vue seront perdues.</summary>
    public Task Close(bool askForSave = false)
    {
        if (!CanClose || !_owner.Contains(this))
            return Task.CompletedTask;

        if (askForSave)
        {
            var text = $"Fermer l'onglet « {TabTitle} » ? Les modifications non enregistrées seront perdues.";
            var owner = Application.Current?.MainWindow;
            var answer = owner is null
                ? MessageBox.Show(text, TabTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)
                : MessageBox.Show(owner, text, TabTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (answer != MessageBoxResult.Yes)
                return Task.CompletedTask;
        }

        _owner.Remove(this);
        return Task.CompletedTask;
    }
}
