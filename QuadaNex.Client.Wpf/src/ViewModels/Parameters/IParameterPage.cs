using System.ComponentModel;
using System.Windows.Input;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// Une page de paramétrage : sa barre d'outils d'édition et ses actions.
/// </summary>
public interface IParameterPage : INotifyPropertyChanged
{
    /// <summary>L'intitulé de la page.</summary>
    string Title { get; }

    /// <summary>Le texte d'explication sous l'intitulé.</summary>
    string Subtitle { get; }

    /// <summary>Une ligne ou un champ a été modifié depuis le dernier enregistrement.</summary>
    bool HasChanges { get; }

    /// <summary>La page est modifiable.</summary>
    bool IsEditable { get; }

    /// <summary>L'ajout est proposé.</summary>
    bool ShowsAdd { get; }

    /// <summary>La commande qui ajoute des lignes.</summary>
    ICommand AddCommand { get; }

    /// <summary>La commande qui enregistre les modifications.</summary>
    ICommand SaveCommand { get; }

    /// <summary>La commande qui recharge les données.</summary>
    ICommand RefreshCommand { get; }
}
