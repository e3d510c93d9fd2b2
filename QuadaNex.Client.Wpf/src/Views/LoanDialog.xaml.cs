/*
 * Edits one loan and closes with the editor's saved flag as the dialog result.
 */
using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

public partial class LoanDialog : Window
{
    public LoanDialog(EditorViewModel editor)
    {
        InitializeComponent();
        DataContext = editor;
        // Setting DialogResult closes the modal window and becomes ShowDialog's return value.
        editor.CloseRequested += (_, saved) => DialogResult = saved;
    }
}
