using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuadaNex.Client.Wpf.ViewModels
{
    /// <summary>
    /// Base de tous les view-models : notifie <c>PropertyChanged</c> et forge un seul chemin
    /// <c>Set</c>, pour ne pas dupliquer la comparaison sur chaque propriété.
    /// </summary>
    public abstract class ObservableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Returns false when the value is equal, so callers can skip raising dependent properties
        /// and any side effects.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            // The caller's member name is filled in by the compiler, so a property setter raises
            // its own name without passing it.
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
