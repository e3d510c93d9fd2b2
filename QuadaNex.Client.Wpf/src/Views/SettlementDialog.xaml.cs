using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Solde de tout compte porté sur le bulletin de sortie.</summary>
public partial class SettlementDialog : Window
{
    public SettlementDialog(TerminationEditorViewModel editor)
    {
        InitializeComponent();
        DataContext = editor;
        // DialogResult ferme la fenêtre ; vrai après un enregistrement réussi.
        editor.CloseRequested += (_, saved) => DialogResult = saved;
    }
}
