// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Smartmill.Sdk.Wpf.Utils;

/// <summary>Indicateur d'occupation : chaque <see cref="Begin"/> le tient levé jusqu'à la libération de son jeton.</summary>
public interface IBusyService : INotifyPropertyChanged
{
    /// <summary>Vrai tant qu'au moins un travail est en cours.</summary>
    bool IsBusy { get; }

    /// <summary>Le message du dernier travail commencé encore en cours.</summary>
    string? Message { get; }

    /// <summary>Commence un travail ; le libérer le termine.</summary>
    IDisposable Begin(string message);
}

/// <summary>Compte les travaux en cours ; les travaux imbriqués gardent l'indicateur levé jusqu'au dernier.</summary>
public sealed class BusyService : IBusyService
{
    private readonly object _gate = new();
    private readonly List<Scope> _scopes = [];

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsBusy { get { lock (_gate) return _scopes.Count > 0; } }

    public string? Message { get { lock (_gate) return _scopes.Count > 0 ? _scopes[^1].Message : null; } }

    public IDisposable Begin(string message)
    {
        var scope = new Scope(this, message);
        lock (_gate) _scopes.Add(scope);
        Changed();
        return scope;
    }

    private void End(Scope scope)
    {
        lock (_gate)
        {
            if (!_scopes.Remove(scope)) return; // jeton déjà libéré
        }
        Changed();
    }

    private void Changed()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBusy)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
        // Les commandes dont le CanExecute lit IsBusy sont réévaluées sur le fil de l'interface.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess())
            CommandManager.InvalidateRequerySuggested();
        else
            dispatcher.BeginInvoke(CommandManager.InvalidateRequerySuggested);
    }

    private sealed class Scope(BusyService owner, string message) : IDisposable
    {
        public string Message { get; } = message;

        public void Dispose() => owner.End(this);
    }
}
