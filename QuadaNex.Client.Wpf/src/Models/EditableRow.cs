using System.ComponentModel;
using System.Runtime.CompilerServices;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Base d'une ligne de grille du paramétrage : identifiant, état
/// « modifié », notification de changement.
/// </summary>
public abstract class EditableRow : IEditableRow, INotifyPropertyChanged
{
    private Guid? _id;
    private bool _isDirty;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Identifiant de la ligne ; <c>null</c> tant qu'elle n'est pas
    /// enregistrée, ce qui vaut aussi <c>IsNew == true</c>.
    /// </summary>
    public Guid? Id
    {
        get => _id;
        set
        {
            // Setting the id never marks the row modified, because it is assigned on load or save
            // rather than by a user edit. IsNew depends on it, so that property is notified too.
            if (Set(ref _id, value, markDirty: false))
            {
                OnPropertyChanged(nameof(IsNew));
            }
        }
    }

    public bool IsNew => Id is null;

    public bool IsDirty
    {
        get => _isDirty;
        // markDirty is false here. Setting IsDirty through the shared setter would otherwise set
        // IsDirty again.
        set => Set(ref _isDirty, value, markDirty: false);
    }

    /// <summary>
    /// Setter partagé : notifie, et marque la ligne « modifiée » sauf si
    /// <paramref name="markDirty"/> est à <c>false</c>.
    /// </summary>
    /// <returns><c>true</c> si la valeur a effectivement changé.</returns>
    protected bool Set<T>(ref T field, T value, bool markDirty = true, [CallerMemberName] string? propertyName = null)
    {
        // Assigning an equal value raises no notification and leaves IsDirty alone, so re-entering
        // the same value does not mark the row.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);

        if (markDirty)
        {
            IsDirty = true;
        }

        return true;
    }

    protected void OnPropertyChanged(string? propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
