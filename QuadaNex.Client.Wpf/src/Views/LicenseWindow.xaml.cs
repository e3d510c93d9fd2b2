/*
 * Shows the coordinator's licence status, detail lines and per-module inclusion, and lets the
 * operator replace the licence when opened with canChange. Change_Click collects an email and key
 * through the activation window and passes them to ChangeAsync. Only when the coordinator reports
 * the licence as applied does it set Changed and redraw through Refresh. A refusal or an exception
 * leaves Changed false and tells the operator the current licence is kept.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Smartmill.Sdk.Licensing.Wpf;
using QuadaNex.Client.Wpf.Coordinators;
using License = QuadaNex.Client.Wpf.Coordinators.LicenseCoordinator;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>License status and the first-run / expired-session change window.</summary>
public partial class LicenseWindow : Window
{
    private static readonly Brush Enabled = new SolidColorBrush(Color.FromRgb(4, 120, 87));
    private static readonly Brush Disabled = new SolidColorBrush(Color.FromRgb(156, 163, 175));
    private static readonly Brush Failed = new SolidColorBrush(Color.FromRgb(185, 28, 28));

    private readonly License _coordinator;

    /// <summary>True when a new, validated licence was applied.</summary>
    public bool Changed { get; private set; }

    public LicenseWindow(License coordinator, bool canChange)
    {
        InitializeComponent();
        _coordinator = coordinator;
        ChangeButton.IsEnabled = canChange;
        // Without canChange the button stays disabled and the hint explains why.
        HintText.Visibility = canChange ? Visibility.Collapsed : Visibility.Visible;
        Refresh();
    }

    private void Refresh()
    {
        var status = _coordinator.Current;
        StatusText.Text = status.IsActive ? "Licence active" : status.Message;
        StatusText.Foreground = status.IsActive ? Enabled : Failed;

        // Lines are projected to objects with Label and Value properties, the names the XAML
        // bindings read.
        Details.ItemsSource = _coordinator.Describe()
            .Select(line => new { Label = line.Label, Value = line.Value })
            .ToArray();

        // Each module gets a marker, a brush and a note, and only excluded modules carry the "non
        // inclus" note.
        Modules.ItemsSource = _coordinator.GetModules()
            .Select(module => new
            {
                Name = module.Label,
                Marker = module.Enabled ? "✓" : "✗",
                Color = module.Enabled ? Enabled : Disabled,
                Note = module.Enabled ? string.Empty : "non inclus dans la licence",
            })
            .ToArray();
    }

    private async void Change_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new LicenseActivationWindow(_coordinator.ReadEmail()) { Owner = this };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // The button is disabled during the await, so a second click cannot start a parallel
        // change.
        ChangeButton.IsEnabled = false;
        try
        {
            var (applied, message) = await _coordinator.ChangeAsync(dialog.Email, dialog.ActivationKey);
            // A refusal comes back as applied false with a message rather than as an exception,
            // and is shown as a warning.
            if (!applied)
            {
                MessageBox.Show(this, message + "\n\nLa licence actuelle est conservée.", Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Changed = true;
            MessageBox.Show(this, "La nouvelle licence est activée.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
            Refresh();
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps nested exceptions, so the innermost cause's message is
            // displayed.
            MessageBox.Show(this, "La licence n'a pas pu être activée : " + ex.GetBaseException().Message +
                "\n\nLa licence actuelle est conservée.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        finally
        {
            ChangeButton.IsEnabled = true;
        }
    }
}
