// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
using System.ComponentModel;
using System.Windows.Input;

namespace Smartmill.Sdk.Wpf.Utils;

/// <summary>Base des view-models de fenêtre : notification de propriété, avec relance des commandes à la demande.</summary>
public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Notifie <paramref name="propertyName"/> ; <paramref name="refreshCommands"/> fait aussi
    /// réévaluer l'état des commandes (leur CanExecute peut dépendre de la propriété).</summary>
    protected void RaisePropertyChanged(string propertyName, bool refreshCommands)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        if (refreshCommands)
            CommandManager.InvalidateRequerySuggested();
    }
}
