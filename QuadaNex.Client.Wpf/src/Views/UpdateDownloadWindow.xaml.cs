using System.ComponentModel;
using System.Windows;
using QuadaNex.Client.Wpf.Services.Updates;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Téléchargement de l'installateur d'une mise à jour, avec sa progression ; se ferme seul à la fin.</summary>
public partial class UpdateDownloadWindow : Window
{
    private readonly CancellationTokenSource _cancel = new();
    private bool _done;

    /// <summary>L'erreur du téléchargement, null s'il a abouti ou a été annulé.</summary>
    public Exception? Error { get; private set; }

    /// <summary>Le chemin de l'installateur téléchargé ; null quand le téléchargement a été annulé.</summary>
    public string? InstallerPath { get; private set; }

    public UpdateDownloadWindow(IUpdateService updates, UpdateManifest manifest)
    {
        InitializeComponent();
        StatusText.Text = $"Téléchargement de la version {manifest.Version}…";
        Loaded += async (_, _) =>
        {
            // Progress<T> rapporte sur le fil de l'interface, où la fenêtre a été créée.
            var progress = new Progress<UpdateDownloadProgress>(Show);
            try
            {
                InstallerPath = await updates.DownloadAsync(manifest, progress, _cancel.Token);
            }
            catch (OperationCanceledException)
            {
                // Annulé : ni erreur ni chemin.
            }
            catch (Exception exception)
            {
                Error = exception;
            }

            _done = true;
            Close();
        };
    }

    private void Show(UpdateDownloadProgress progress)
    {
        if (progress.IsVerifying)
        {
            StatusText.Text = "Vérification de l'installateur…";
            Progress.IsIndeterminate = true;
            return;
        }

        // Sans taille annoncée, la barre tourne sans pourcentage.
        Progress.IsIndeterminate = progress.TotalBytes is not > 0;
        if (progress.TotalBytes is long total && total > 0)
        {
            Progress.Value = 100d * progress.BytesReceived / total;
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        _cancel.Cancel();
        CancelButton.IsEnabled = false;
    }

    /// <summary>Fermer la fenêtre pendant le téléchargement l'annule ; elle se ferme quand la tâche a rendu la main.</summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        if (!_done)
        {
            _cancel.Cancel();
            e.Cancel = true;
        }

        base.OnClosing(e);
    }
}
