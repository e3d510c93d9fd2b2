// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Smartmill.Sdk.Reporting.Html;

namespace Smartmill.Sdk.Reporting.Wpf;

/// <summary>Options de l'aperçu : un bouton d'envoi qui reçoit le PDF du document.</summary>
public sealed class ReportPreviewOptions
{
    /// <summary>Libellé du bouton d'envoi.</summary>
    public string SendLabel { get; set; } = "Envoyer…";

    /// <summary>Lance l'envoi dès l'ouverture de l'aperçu.</summary>
    public bool SendOnOpen { get; set; }

    /// <summary>L'envoi : le chemin du PDF du document et la fenêtre d'aperçu.</summary>
    public Func<string, Window, Task>? Send { get; set; }
}

/// <summary>Fenêtre d'aperçu d'un document : impression, enregistrement en PDF, envoi.</summary>
public static class ReportPreview
{
    /// <summary>Ouvre l'aperçu (non modal) du document.</summary>
    public static void Show(ReportDocument document, ReportPreviewOptions? preview = null) =>
        new PreviewWindow(document, preview).Show();

    private sealed class PreviewWindow : Window
    {
        private readonly ReportDocument _document;
        private readonly ReportPreviewOptions? _options;
        private readonly WebView2 _browser = new();
        private readonly StackPanel _toolbar = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(8) };

        public PreviewWindow(ReportDocument document, ReportPreviewOptions? options)
        {
            _document = document;
            _options = options;
            Title = document.Title;
            Width = 900;
            Height = 1000;
            Owner = Application.Current?.MainWindow is { IsVisible: true } main ? main : null;
            WindowStartupLocation = Owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

            AddButton("Imprimer…", () => { _browser.CoreWebView2?.ShowPrintUI(CoreWebView2PrintDialogKind.Browser); return Task.CompletedTask; });
            AddButton("Enregistrer en PDF…", SavePdfAsync);
            if (options?.Send is not null)
                AddButton(options.SendLabel, SendAsync);
            _toolbar.IsEnabled = false;

            var layout = new DockPanel();
            DockPanel.SetDock(_toolbar, Dock.Top);
            layout.Children.Add(_toolbar);
            layout.Children.Add(_browser);
            Content = layout;
            Loaded += async (_, _) => await LoadAsync();
        }

        private void AddButton(string label, Func<Task> action)
        {
            var button = new Button { Content = label, Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(0, 0, 8, 0) };
            button.Click += async (_, _) => await RunAsync(action);
            _toolbar.Children.Add(button);
        }

        private async Task LoadAsync()
        {
            await RunAsync(async () =>
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    Assembly.GetEntryAssembly()?.GetName().Name ?? "Smartmill", "WebView2");
                await _browser.EnsureCoreWebView2Async(await CoreWebView2Environment.CreateAsync(null, folder));
                var loaded = new TaskCompletionSource();
                _browser.CoreWebView2.NavigationCompleted += (_, _) => loaded.TrySetResult();
                _browser.NavigateToString(_document.Html.Html);
                await loaded.Task;
                _toolbar.IsEnabled = true;
                if (_options is { SendOnOpen: true, Send: not null })
                    await SendAsync();
            });
        }

        private async Task SavePdfAsync()
        {
            var dialog = new SaveFileDialog { Filter = "Document PDF (*.pdf)|*.pdf", FileName = FileName(_document.Title) + ".pdf" };
            if (dialog.ShowDialog(this) == true)
                await PrintToPdfAsync(dialog.FileName);
        }

        private async Task SendAsync()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, FileName(_document.Title) + ".pdf");
            await PrintToPdfAsync(path);
            await _options!.Send!(path, this);
        }

        private async Task PrintToPdfAsync(string path)
        {
            var page = _document.Html.Layout;
            var settings = _browser.CoreWebView2.Environment.CreatePrintSettings();
            settings.ShouldPrintBackgrounds = true;
            settings.ShouldPrintHeaderAndFooter = false;
            (settings.PageWidth, settings.PageHeight) = (page.Width / 25.4, page.Height / 25.4);
            (settings.MarginTop, settings.MarginBottom) = (page.Top / 25.4, page.Bottom / 25.4);
            (settings.MarginLeft, settings.MarginRight) = (page.Left / 25.4, page.Right / 25.4);
            if (!await _browser.CoreWebView2.PrintToPdfAsync(path, settings))
                throw new InvalidOperationException("Le PDF n'a pas pu être créé.");
        }

        private async Task RunAsync(Func<Task> action)
        {
            _toolbar.IsEnabled = false;
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.GetBaseException().Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                _toolbar.IsEnabled = _browser.CoreWebView2 is not null;
            }
        }

        private static string FileName(string title)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var name = new string(title.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
            return name.Length == 0 ? "Document" : name;
        }
    }
}
