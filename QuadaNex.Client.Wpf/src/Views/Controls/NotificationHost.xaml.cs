using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.Services.Notifications;

namespace QuadaNex.Client.Wpf.Views.Controls;

/// <summary>
/// Pile de toasts affichée en haut à droite. La fenêtre lui confie le
/// <see cref="INotificationService"/> ; chaque carte y est liée par son <c>DataContext</c>.
/// Ce code-behind ne fait que relayer les gestes (survol, fermeture).
/// </summary>
public partial class NotificationHost : UserControl
{
    public NotificationHost() => InitializeComponent();

    /// <summary>
    /// The host's DataContext is the service, while each card's DataContext is its Notification;
    /// handlers read the item from the sender.
    /// </summary>
    private INotificationService? Service => DataContext as INotificationService;

    /// <summary>
    /// Entering pauses the toast and leaving resumes it, so both handlers must stay paired on the
    /// same notification.
    /// </summary>
    private void Toast_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (((FrameworkElement)sender).DataContext is Notification notification)
            Service?.Pause(notification);
    }

    private void Toast_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (((FrameworkElement)sender).DataContext is Notification notification)
            Service?.Resume(notification);
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        if (((FrameworkElement)sender).DataContext is Notification notification)
            Service?.Dismiss(notification);
    }
}
