using System.ComponentModel;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// Une ligne de paramétrage modifiable sur place, dont les modifications sont suivies.
/// </summary>
public interface IEditableRow : INotifyPropertyChanged
{
    /// <summary>Vrai quand la ligne n'a pas encore été enregistrée.</summary>
    bool IsNew { get; }

    /// <summary>Vrai quand la ligne a été modifiée depuis son chargement ou son dernier
    /// enregistrement.</summary>
    bool IsDirty { get; set; }
}
