/*
 * Modal editor dialog: the editor's CloseRequested sets DialogResult, which closes the dialog and
 * returns the saved flag.
 */
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

public partial class AbsenceDialog
{
	public AbsenceDialog(EditorViewModel editor)
	{
		InitializeComponent();
		DataContext = editor;
		editor.CloseRequested += (_, saved) => DialogResult = saved;
	}
}
