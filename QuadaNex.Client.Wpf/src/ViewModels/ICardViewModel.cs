using System;
using System.ComponentModel;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Un ViewModel de fiche d'édition, affiché dans un onglet.
/// </summary>
public interface ICardViewModel : INotifyPropertyChanged
{
    /// <summary>L'intitulé de l'onglet.</summary>
    string TabTitle { get; }

    /// <summary>Déclenché après l'enregistrement, portant l'identifiant donné.</summary>
    event EventHandler<Guid>? Saved;

    /// <summary>Déclenché pour fermer l'onglet.</summary>
    event EventHandler CloseRequested;

    /// <summary>Déclenché quand la ressource est supprimée.</summary>
    event EventHandler? Deleted;
}
