using System.Windows;

namespace QuadaNex.Client.Wpf.Views.SplashWindow;

/// <summary>Fenêtre d'attente affichée au démarrage, avant la vérification de la licence.</summary>
public partial class Splash : Window
{
    public Splash()
    {
        InitializeComponent();
    }

    /// <summary>Affiche le splash tout de suite et le rend, pour le fermer ensuite.</summary>
    public static Splash Open()
    {
        var splash = new Splash();
        // WPF prend la première fenêtre créée pour fenêtre principale ; l'application ne la pose
        // qu'à l'ouverture de la session.
        if (System.Windows.Application.Current is { } app && ReferenceEquals(app.MainWindow, splash))
        {
            app.MainWindow = null;
        }

        splash.Show();
        return splash;
    }
}
