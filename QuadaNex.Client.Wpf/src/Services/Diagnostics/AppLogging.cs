/*
 * Sets up Serilog to write daily rolling log files under the user's local application data folder,
 * and sends unhandled exceptions from the UI thread, the app domain and unobserved tasks into that
 * log. Configure replaces the static Log.Logger, so it must run before anything else logs.
 * Shutdown flushes the log and closes it at exit. An error on the UI thread is marked handled and
 * shown in a message box, so the application keeps running. OpenFolder creates the log folder if
 * needed and opens it in Explorer.
 */
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.File;

namespace QuadaNex.Client.Wpf.Services.Diagnostics;

/// <summary>
/// Journalisation technique sur fichiers rotatifs, avec capture des erreurs non gérées.
/// </summary>
internal static class AppLogging
{
    /// <summary>
    /// Computed once per process; the file sink, OpenFolder and the error dialog all use this same
    /// path.
    /// </summary>
    public static string Folder { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "QuadaNex", "Logs");

    /// <summary>
    /// Initialise Serilog puis connecte les trois points de capture des erreurs non gérées.
    /// </summary>
    public static void Configure(System.Windows.Application application)
    {
        // Information and above is kept, but sources whose context starts with Microsoft or
        // System.Net.Http are kept only from Warning. Daily rolling inserts the date into the file
        // name, 30 files are retained, and each file is capped at 1 GiB.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
            .MinimumLevel.Override("System.Net.Http", LogEventLevel.Warning)
            .WriteTo.File(Path.Combine(Folder, "client-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 30,
                fileSizeLimitBytes: 1_073_741_824,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        Log.Information("Démarrage de QuadaNex {Version} sur {Machine} ({User})",
            version, Environment.MachineName, Environment.UserName);

        application.DispatcherUnhandledException += OnDispatcherUnhandledException;
        // When ExceptionObject is not an Exception, the cast yields null and only the message is
        // logged. This event cannot stop the process from ending; it only records the error.
        AppDomain.CurrentDomain.UnhandledException += (_, e) => Log.Fatal(e.ExceptionObject as Exception, "Erreur fatale non gérée");
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Log.Error(e.Exception, "Erreur non observée d'une tâche en arrière-plan");
            // Marking the exception observed keeps the runtime from escalating it when it is
            // finalized.
            e.SetObserved();
        };
    }

    public static void Shutdown()
    {
        Log.Information("Arrêt de Smart-mill Nova");
        // Flushes buffered events to the file. After this call Serilog resets Log.Logger, so later
        // Log calls are not written.
        Log.CloseAndFlush();
    }

    /// <summary>
    /// Ouvre le dossier des journaux dans l'explorateur.
    /// </summary>
    public static void OpenFolder()
    {
        Directory.CreateDirectory(Folder);
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", $"\"{Folder}\"")
        {
            UseShellExecute = true,
        });
    }

    private static void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        Log.Error(e.Exception, "Erreur non gérée sur le thread de l'interface");
        // Setting Handled stops WPF from ending the application, so the dialog below reports the
        // error while the UI stays alive.
        e.Handled = true;
        MessageBox.Show(
            $"Une erreur inattendue s'est produite :\n{e.Exception.GetBaseException().Message}\n\n" +
            $"Le détail a été enregistré dans le journal (Aide › Journaux d'erreurs) :\n{Folder}",
            "Smart-mill Nova", MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
