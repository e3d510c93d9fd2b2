using System.Windows.Input;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>Une page de paramétrage dont les lignes se gèrent de la grille.</summary>
public interface IEditableListPage : IParameterPage
{
    /// <summary>La commande qui supprime une ligne de la grille.</summary>
    ICommand DeleteCommand { get; }

    /// <summary>Décrit la ligne à supprimer.</summary>
    /// <param name="row">La ligne, au type propre à la page.</param>
    string Describe(object row);
}
