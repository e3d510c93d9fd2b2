/*
 * Renders an HtmlReport to a PDF file using a WebView2 control hosted in an off-screen window. The
 * browser environment is created on first use and cached in a static field for all later exports,
 * while each call creates and disposes its own window and control. The HTML is loaded, page size
 * and margins are converted from the report layout, and the control prints to the given path.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Smartmill.Sdk.Reporting.Html;
using System.IO;
using System.Windows;
using System.Windows.Interop;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// Rend un document QuadaNex en PDF, sans passer par un navigateur externe.
/// </summary>
internal static class PdfExporter
{
    /// <summary>
    /// Shared by every export and never disposed. Its user data folder lies under QuadaNex\WebView2
    /// in the local application data folder.
    /// </summary>
    private static CoreWebView2Environment? _environment;

    public static async Task ExportAsync(HtmlReport report, string path, CancellationToken cancellationToken = default)
    {
        // The window is shown at -20000, -20000 with no taskbar entry and no activation, so the
        // control lives in a real window that stays out of view.
        Window window = new()
        {
            Width = 900,
            Height = 1200,
            Left = -20000,
            Top = -20000,
            ShowInTaskbar = false,
            WindowStyle = WindowStyle.None,
            ShowActivated = false,
            AllowsTransparency = false,
        };
        WebView2 browser = new();
        window.Content = browser;
        try
        {
            window.Show();
            _environment ??= await CoreWebView2Environment.CreateAsync(null, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuadaNex", "WebView2"));
            await browser.EnsureCoreWebView2Async(_environment);
            TaskCompletionSource loaded = new();
            // The handler is attached before NavigateToString so the completion event cannot be
            // missed. TrySet calls keep any later event from throwing.
            browser.CoreWebView2.NavigationCompleted += (_, navigation) =>
            {
                if (navigation.IsSuccess)
                {
                    loaded.TrySetResult();
                }
                else
                {
                    loaded.TrySetException(new InvalidOperationException(
                        $"Le document n'a pas pu être préparé ({navigation.WebErrorStatus})."));
                }
            };
            browser.NavigateToString(report.Html);
            // The wait ends with a TimeoutException after 60 seconds, or with an
            // OperationCanceledException when the token is cancelled.
            await loaded.Task.WaitAsync(TimeSpan.FromSeconds(60), cancellationToken);
            // Layout values are divided by 25.4 to convert millimetres into the inches that the
            // print settings use; for example, a 210 mm width gives about 8.27.
            CoreWebView2PrintSettings settings = browser.CoreWebView2.Environment.CreatePrintSettings();
            settings.ShouldPrintBackgrounds = true;
            settings.ShouldPrintHeaderAndFooter = false;
            (settings.PageWidth, settings.PageHeight) = (report.Layout.Width / 25.4, report.Layout.Height / 25.4);
            (settings.MarginTop, settings.MarginBottom) = (report.Layout.Top / 25.4, report.Layout.Bottom / 25.4);
            (settings.MarginLeft, settings.MarginRight) = (report.Layout.Left / 25.4, report.Layout.Right / 25.4);
            if (!await browser.CoreWebView2.PrintToPdfAsync(path, settings))
            {
                throw new InvalidOperationException("Le PDF n'a pas pu être créé.");
            }
        }
        finally
        {
            // Runs on success and failure alike, so neither the control nor the window outlives
            // the call.
            browser.Dispose();
            window.Close();
        }
    }
}
