using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Saisie d'un crédit logement et de son échéancier.</summary>
public partial class HomeLoanDialog : Window
{
    public HomeLoanDialog(EditorViewModel editor)
    {
        InitializeComponent();
        DataContext = editor;
        // DialogResult ferme la fenêtre ; vrai après un enregistrement réussi.
        editor.CloseRequested += (_, saved) => DialogResult = saved;
    }
}
