using System.Windows.Input;
using QuadaNex.Client.Wpf.Services;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Éditeur modal : validation, sauvegarde serveur, fermeture à l'appelant.</summary>
public abstract class EditorViewModel : ObservableBase
{
    private string _editorError = string.Empty;
    private bool _isIdle = true;

    /// <summary>Titre de la fenêtre.</summary>
    public abstract string Title { get; }

    protected EditorViewModel()
    {
        SaveCommand = new RelayCommand(async _ => await SaveAsync(), _ => IsIdle);
        // Cancelling closes with false whatever the state, even during a save.
        CancelCommand = new RelayCommand(_ => CloseRequested?.Invoke(this, false));
    }

    /// <summary>Demande de fermeture (vrai après une sauvegarde réussie).</summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>Message d'erreur de l'éditeur, vide quand tout est valide.</summary>
    public string EditorError
    {
        get => _editorError;
        private set => Set(ref _editorError, value);
    }

    /// <summary>Vrai hors sauvegarde en cours.</summary>
    public bool IsIdle
    {
        get => _isIdle;
        private set
        {
            if (Set(ref _isIdle, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>Validation des saisies, avant sauvegarde.</summary>
    /// <returns>Le message bloquant, null quand la fiche est valide.</returns>
    protected abstract string? Validate();

    /// <summary>Persistance serveur de la fiche, après validation.</summary>
    protected abstract Task SaveCoreAsync();

    /// <summary>Commandes du pied d'éditeur.</summary>
    public ICommand SaveCommand { get; }

    public ICommand CancelCommand { get; }

    private async Task SaveAsync()
    {
        // Pending edits are committed before Validate runs, so that it sees the latest input.
        PendingEdits.Commit();

        // A null result from Validate means the fiche is valid and is stored as an empty error;
        // any text blocks the save.
        EditorError = Validate() ?? string.Empty;
        if (EditorError.Length > 0)
        {
            return;
        }

        // SaveCommand can only run while IsIdle, so a second click during the save does nothing.
        IsIdle = false;
        try
        {
            await SaveCoreAsync();
            // The close request with true is raised only after SaveCoreAsync succeeds; on failure
            // the editor stays open and shows the innermost exception's message.
            CloseRequested?.Invoke(this, true);
        }
        catch (Exception exception)
        {
            EditorError = exception.GetBaseException().Message;
        }
        finally
        {
            IsIdle = true;
        }
    }
}
