/*
 * Builds an AppViewModel from the session's services, passes its sign-out request on to the
 * running App, binds the notification area to the notification service, and shows the client mode
 * once loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf;

public partial class MainWindow : Window
{
    private readonly ClientMode _clientMode;

    public MainWindow(ClientMode clientMode, IServiceProvider serviceProvider)
    {
        _clientMode = clientMode;
        var viewModel = new AppViewModel(serviceProvider);
        // If the current application is not an App, the cast yields null and the request is
        // ignored.
        viewModel.SignOutRequested += (_, _) => (System.Windows.Application.Current as App)?.SignOut();
        DataContext = viewModel;
        InitializeComponent();
        // La zone de notifications est liée au service de notifications.
        NotificationArea.DataContext = serviceProvider.GetRequiredService<INotificationService>();
        Loaded += MainWindow_Loaded;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Only Remote shows multi-poste; any other mode, Local included, shows mono-poste.
        ModeTextBlock.Text = _clientMode == ClientMode.Remote
            ? "Mode : multi-poste"
            : "Mode : mono-poste";
    }
}
