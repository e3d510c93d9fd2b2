using Smartmill.Sdk.Licensing;
using Smartmill.Sdk.Licensing.Wpf;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Diagnostics;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Licensing;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Views;
using QuadaNex.Client.Wpf.Views.SplashWindow;
using QuadaNex.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Serilog;
using QuadaNex.Application;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Services.Printing;


namespace QuadaNex.Client.Wpf;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Set only by SignOut, so MainWindowClosed can tell a sign-out from a real close. It is
    /// cleared again before the session restarts.
    /// </summary>
    private bool _signingOut;
    /// <summary>
    /// Held from startup until OnExit. It stays null when another instance already owns the name,
    /// so OnExit then has nothing to release.
    /// </summary>
    private System.Threading.Mutex? _singleInstance;

    /// <summary>
    /// Splash d'attente : ouvert en tout premier, avant la vérification de la
    /// licence, et fermé juste avant le dialogue de licence.
    /// </summary>
    private Splash? _splash;

    /// <summary>Hôte racine (null tant qu'aucune session n'est ouverte).</summary>
    public IHost? Host { get; private set; }

    /// <summary>Vrai lorsque l'application est hébergée par les tests :
    /// OnStartup ne crée alors rien.</summary>
    internal static bool HostedByTests { get; set; }

    /// <summary>
    /// Built once per process and kept across sign-outs, so StartSession never asks for the licence
    /// again.
    /// </summary>
    private Smartmill.Sdk.Licensing.LicenseManager? _license;
    private LicenseCoordinator? _licenseCoordinator;

    /// <summary>
    /// Aligne la langue des éléments WPF (formats des bindings) sur la culture du poste.
    /// </summary>
    internal static void UseCurrentCulture()
    {
        // OverrideMetadata on FrameworkElement may run only once per process, so this must not be
        // called again for a new session.
        System.Windows.FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(System.Windows.FrameworkElement),
            new System.Windows.FrameworkPropertyMetadata(
                System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // Tests create App without showing a window, so nothing is built: no mutex, no logging and
        // no splash.
        if (HostedByTests)
        {
            return;
        }

        AppLogging.Configure(this);

        // Un seul exemplaire du client par poste.
        _singleInstance = new System.Threading.Mutex(true, @"Local\MiteNia.Nova.Client", out bool created);
        // The mutex name is per Windows session ("Local\"), so the limit of one copy applies per
        // signed-in user on the machine.
        if (!created)
        {
            // The handle is dropped here, so OnExit does not try to release a mutex that this
            // process never owned.
            _singleInstance.Dispose();
            _singleInstance = null;
            System.Windows.MessageBox.Show("Smart-mill Nova est déjà ouvert sur ce poste.",
                "Smart-mill Nova", MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
            return;
        }

        try
        {
            // Le splash est posé tout de suite, avant la vérification de licence.
            _splash = QuadaNex.Client.Wpf.Views.SplashWindow.Splash.Open();

            // Les formats des bindings suivent la culture du poste.
            UseCurrentCulture();

            // L'application reste vivante pendant la vérification de licence et le
            // choix du mode, qui se présentent avant la fenêtre principale.
            ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

            // StartAsync is left running on purpose. Its own catch reports failures, because an
            // exception there would not reach this try.
            base.OnStartup(e);

            // Le démarrage asynchrone vérifie la licence, puis ouvre la fenêtre
            // principale (StartSession).
            StartAsync();
        }
        catch (Exception ex)
        {
            // L'erreur est consignée (journal et fichier) avant d'être relancée.
            ReportStartupFailure(ex);
            // Rethrown after logging, so the failure still ends the process instead of leaving a
            // hidden app alive under OnExplicitShutdown.
            throw;
        }
    }

    private async System.Threading.Tasks.Task StartAsync()
    {
        try
        {
            // Le splash peut s'afficher avant la lecture de licence.
            await System.Threading.Tasks.Task.Yield();
            // The check short-circuits: no session is built when the licence is refused.
            if (!await EnsureLicenseAsync() || !StartSession())
            {
                // With OnExplicitShutdown set, nothing else would end the process when the user
                // cancels.
                Shutdown();
            }
        }
        catch (Exception ex)
        {
            ReportStartupFailure(ex);
            MessageBox.Show($"Le démarrage a échoué : {ex.GetBaseException().Message}",
                "Smart-mill Nova", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }

    private void ReportStartupFailure(Exception ex)
    {
        CloseSplash();
        Log.Fatal(ex, "Échec du démarrage");
        // The log is flushed before the file write, in case the process ends right after a
        // rethrow.
        Log.CloseAndFlush();
        // This is a last-resort trace. A failed write is ignored so that it cannot hide the
        // original exception.
        try { File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "startup-error.txt"), ex.ToString()); } catch { }
    }

    /// <summary>
    /// Vérifie ou fait saisir la licence. Le <see cref="LicenseCoordinator"/> créé ici
    /// est partagé avec l'hôte de chaque session.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> EnsureLicenseAsync()
    {
        var configurationRoot = new Microsoft.Extensions.Configuration.ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .Build();
        var options = new Smartmill.Sdk.Licensing.LicenseOptions
        {
            LicenseEndpoint = configurationRoot["Licensing:LicenseEndpoint"] ?? string.Empty,
            LegacyAppFolderNames = Array.Empty<string>(),
            OnError = (exception, context) => Log.Error(exception, "Licence : {Context}", context)
        };
        // CloseSplash runs before the activator and lock, so any dialog they open is not hidden
        // behind the splash.
        _license = new Smartmill.Sdk.Licensing.LicenseManager(options);
        // Le splash s'efface ici pour que la fenêtre de licence apparaisse immédiatement.
        CloseSplash();
        var activator = new Smartmill.Sdk.Licensing.LicenseActivator(options, _license);
        _licenseCoordinator = new LicenseCoordinator(activator, new Smartmill.Sdk.Licensing.LicenseStorage(options));

        // Le verrou fichier couvre toute la vérification de licence.
        using var licenseLock = await LicenseFileLock.AcquireAsync(TimeSpan.FromSeconds(60));
        // The lock is disposed only when the method returns, so it also covers the Payroll loop
        // and the ChangeAsync calls.
        if (!await LicenseBootstrapper.EnsureLicenseAsync(activator))
        {
            return false;
        }

        // The loop repeats until the licence includes Payroll or the user answers No. A cancelled
        // dialog just asks the question again.
        while (!_licenseCoordinator.HasPayroll)
        {
            var choice = MessageBox.Show(
                "La licence installée n'inclut pas le module Paie.\n\nSaisir une autre licence ?",
                "Smart-mill Nova", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);
            if (choice != MessageBoxResult.Yes)
            {
                return false;
            }

            var dialog = new LicenseActivationWindow(_licenseCoordinator.ReadEmail());
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    var (activated, failureMessage) = await _licenseCoordinator.ChangeAsync(dialog.Email, dialog.ActivationKey);
                    if (!activated)
                    {
                        MessageBox.Show($"{failureMessage}\n\nLa licence actuelle est conservée.", "Licence",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (System.Exception ex)
                {
                    // Sans ce catch, l'exception du serveur annulerait le démarrage.
                    MessageBox.Show($"La licence n'a pas pu être activée : {ex.GetBaseException().Message}",
                        "Licence", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Crée l'host racine, ouvre la session et affiche la fenêtre principale.
    /// Relancé après une déconnexion : la licence est déjà chargée en mémoire,
    /// la saisie n'est pas répétée. Retourne vrai si une session est ouverte et
    /// la fenêtre principale affichée.
    /// </summary>
    private bool StartSession()
    {
        // Each pass through the loop reloads the settings, so a mode saved by ModeSelectionWindow
        // or LoginWindow takes effect.
        ConnectionSettings settings;

        while (true)
        {
            settings = ConnectionSettings.Load();
            Host = BuildHost(settings, _licenseCoordinator!);
            // The host is started before the database step and the login, because both resolve
            // services from it.
            Host.Start();

            if (settings.Mode == ClientMode.Local)
            {
                // En mode local, la base est initialisée avant la connexion.
                try
                {
                    // Running on the thread pool avoids a deadlock: the UI thread blocks here, and
                    // async continuations must not need it.
                    System.Threading.Tasks.Task.Run(() =>
                        DatabaseInitializer.InitializeQuadaNexDatabaseAsync(Host.Services))
                        .GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    CloseSplash();
                    if (MessageBox.Show($"La base de données n'a pas pu être initialisée : {ex.GetBaseException().Message}\n\nChanger le mode de connexion ?",
                        "Smart-mill Nova", MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.No) != MessageBoxResult.Yes)
                    {
                        return false;
                    }

                    var modeDialog = new ModeSelectionWindow(settings);
                    if (modeDialog.ShowDialog() != true)
                    {
                        return false;
                    }

                    // The new mode is saved and the host rebuilt, so the next pass builds services
                    // for that mode.
                    new ConnectionSettings(modeDialog.SelectedMode, modeDialog.ApiBaseUrl).Save();
                    StopHost();
                    continue;
                }
            }

            CloseSplash();
            var login = new LoginWindow(
                Host.Services.GetRequiredService<IAccountService>(),
                Host.Services.GetRequiredService<SecuritySession>(),
                settings.Describe(Host.Services.GetRequiredService<IConfiguration>().GetConnectionString("QuadaNex")));
            if (login.ShowDialog() == true)
            {
                break;
            }

            // A cancelled login ends startup unless the user changed the connection, which
            // rebuilds the host and retries.
            if (!login.ConnectionChanged)
            {
                return false;
            }

            StopHost();
        }

        // No main window is shown until a company file is open or created.
        if (!OpenInitialCompany(Host.Services))
        {
            return false;
        }

        // Mémorisée dès maintenant, pour que la prochaine ouverture puisse
        // proposer ce dossier.
        var workspace = Host.Services.GetRequiredService<IWorkspaceService>();
        ClientPreferences.LastCompanyId = workspace.CurrentCompany?.Id;
        // The handler lives as long as the workspace service, and a new one is attached for each
        // session's host.
        workspace.CurrentCompanyChanged += (_, _) => ClientPreferences.LastCompanyId = workspace.CurrentCompany?.Id;

        // Le service d'impression est instancié dès maintenant.
        Host.Services.GetRequiredService<IPrintService>();

        var mainWindow = new MainWindow(settings.Mode, Host.Services);
        MainWindow = mainWindow;
        // Closed is used to tell a sign-out from a real exit, as decided in MainWindowClosed.
        mainWindow.Closed += MainWindowClosed;
        mainWindow.Show();

        if (Host.Services.GetService<IDatabaseBackupService>() is { } backups)
        {
            // Started without awaiting so the window stays responsive. RunAutomaticBackupAsync
            // catches its own errors.
            _ = RunAutomaticBackupAsync(backups);
        }

        // Mises à jour vérifiées en fond.
        _ = Host.Services.GetRequiredService<UpdateCoordinator>().CheckAsync(interactive: false, owner: mainWindow);

        // La session est ouverte : son renouvellement est activé.
        Host.Services.GetRequiredService<SessionRenewal>().Enabled = true;
        return true;
    }

    private async System.Threading.Tasks.Task RunAutomaticBackupAsync(IDatabaseBackupService backups)
    {
        // The notification service is resolved before the await, because StopHost may clear Host
        // while the backup is still running.
        var notifications = Host.Services.GetRequiredService<INotificationService>();
        try
        {
            var backup = await System.Threading.Tasks.Task.Run(() => backups.RunAutomaticBackupAsync());
            if (backup is not null)
            {
                Log.Information("Sauvegarde automatique : {Path} ({Size} octets)", backup.FilePath, backup.SizeBytes);
            }
        }
        catch (System.Exception ex)
        {
            Log.Error(ex, "La sauvegarde automatique a échoué");
            notifications.Warning($"La sauvegarde automatique a échoué : {ex.GetBaseException().Message}", "Sauvegarde");
        }
    }

    /// <summary>Ferme le splash s'il est encore affiché ; sans effet sinon.</summary>
    private void CloseSplash()
    {
        _splash?.Close();
        _splash = null;
    }

    public void SignOut()
    {
        // This guards against re-entry and against a sign-out request before any window exists.
        if (_signingOut || MainWindow is null)
        {
            return;
        }

        // Le renouvellement s'arrête avec la session ; StartSession le réactive.
        _signingOut = true;
        // Host is not null here because MainWindow is set only after a successful StartSession.
        Host!.Services.GetRequiredService<SessionRenewal>().Enabled = false;
        MainWindow.Close();
    }

    /// <summary>
    /// Fermeture de la fenêtre principale : quitte l'application, sauf quand
    /// c'est <see cref="SignOut"/> qui la ferme pour revenir à l'écran de
    /// connexion.
    /// </summary>
    private void MainWindowClosed(object? sender, System.EventArgs e)
    {
        // Any close other than a sign-out, such as the title-bar X, ends the application.
        if (!_signingOut)
        {
            Shutdown();
            return;
        }

        _signingOut = false;
        // This is cleared so that a second SignOut is ignored until StartSession sets a new
        // window.
        MainWindow = null;
        // La reconnexion est différée après la fin du traitement de la fermeture.
        Current.Dispatcher.BeginInvoke(() =>
        {
            StopHost();
            if (!StartSession())
            {
                Shutdown();
            }
        });
    }

    private void StopHost()
    {
        var host = Host;
        // Host is cleared first so later callers never see a host that is being disposed.
        Host = null;
        if (host is not null)
        {
            // StopAsync is awaited off the UI thread so hosted services that post to the
            // dispatcher cannot deadlock.
            System.Threading.Tasks.Task.Run(async () =>
            {
                await host.StopAsync();
                host.Dispose();
            }).GetAwaiter().GetResult();
        }
    }

    private static IHost BuildHost(ConnectionSettings connection, LicenseCoordinator licenseCoordinator) =>
        Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
            .UseContentRoot(AppContext.BaseDirectory)
            .UseSerilog()
            .ConfigureServices((context, services) =>
            {
                // The shared coordinator is registered as the same instance in every session's
                // container.
                services.AddSingleton(licenseCoordinator);
                services.AddQuadaNexInfrastructure(context.Configuration);
                services.AddApplicationServices();
                services.AddWpfServices(connection);
                services.AddWpfViewModels();
                services.AddWpfViews();
            })
            .Build();

    private static bool OpenInitialCompany(System.IServiceProvider services)
    {
        var workspace = services.GetRequiredService<IWorkspaceService>();
        // No account counts as not admin, which is the stricter path.
        var isAdmin = services.GetRequiredService<SecuritySession>().Account?.IsAdmin ?? false;
        // A single company is opened on its own only on the first pass. After a failed open or a
        // cancelled creation, the chooser is shown.
        var autoPick = true;

        while (true)
        {
            IReadOnlyList<CompanyDto> companies = Array.Empty<CompanyDto>();
            string? message = null;
            try
            {
                companies = System.Threading.Tasks.Task.Run(() => workspace.GetCompaniesAsync()).GetAwaiter().GetResult();

                // Un compte ordinaire sans dossier autorisé ne peut pas continuer.
                if (!isAdmin && companies.Count == 0)
                {
                    // This is thrown into the catch just below, so the message shows in the
                    // chooser instead of ending startup.
                    throw new InvalidOperationException("Aucun dossier ne vous est autorisé. Contactez un administrateur.");
                }
            }
            catch (System.Exception ex)
            {
                message = $"Les dossiers n'ont pas pu être chargés : {ex.GetBaseException().Message}";
            }

            try
            {
                CompanyDto? toOpen = null;
                // The creation dialog opens directly only when the list loaded fine and is empty.
                // A load error goes to the chooser with its message.
                if (message is null && companies.Count == 0)
                {
                    // Aucun dossier encore : le dialogue se présente directement en création.
                }
                else if (autoPick && message is null && companies.Count == 1)
                {
                    toOpen = companies[0];
                }
                else
                {
                    var selection = CompanyDialogs.Choose(companies, isAdmin: isAdmin, message: message, lastUsedId: ClientPreferences.LastCompanyId);
                    if (selection is null)
                    {
                        return false;
                    }

                    toOpen = selection.Company;
                }

                autoPick = false;
                if (toOpen is null)
                {
                    var request = CompanyDialogs.NewCompany(companies.Count == 0);
                    if (request is null)
                    {
                        // Cancelling creation with no company to fall back on ends startup.
                        // Otherwise the chooser is shown again.
                        if (companies.Count == 0)
                        {
                            return false;
                        }

                        continue;
                    }

                    _ = System.Threading.Tasks.Task.Run(() => workspace.CreateAsync(request)).GetAwaiter().GetResult();
                    return true;
                }
                else
                {
                    _ = System.Threading.Tasks.Task.Run(() => workspace.OpenAsync(toOpen.Id)).GetAwaiter().GetResult();
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // A failed open or create shows this message and then loops back to load the
                // company list again.
                MessageBox.Show($"Le dossier n'a pas pu être ouvert : {ex.GetBaseException().Message}",
                    "Smart-mill Nova", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        StopHost();
        AppLogging.Shutdown();
        try
        {
            // ReleaseMutex throws if called from a thread that does not own the mutex. The catch
            // below keeps exit running.
            _singleInstance?.ReleaseMutex();
        }
        catch (ApplicationException)
        {
            // Le mutex n'est plus possédé par ce thread.
        }

        _singleInstance?.Dispose();
        base.OnExit(e);
    }
}
