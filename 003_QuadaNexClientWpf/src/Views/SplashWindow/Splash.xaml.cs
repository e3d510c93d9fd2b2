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
        splash.Show();
        return splash;
    }
}
