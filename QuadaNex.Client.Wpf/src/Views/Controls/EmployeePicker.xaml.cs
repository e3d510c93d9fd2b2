using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views.Controls;

/// <summary>
/// Recherche d'un salarié : zone de saisie + liste des correspondances sous le champ.
/// Son <c>DataContext</c> est un <see cref="EmployeePickerViewModel"/>.
/// </summary>
public partial class EmployeePicker : UserControl
{
    public EmployeePicker() => InitializeComponent();

    /// <summary>
    /// Null whenever the DataContext is not an EmployeePickerViewModel; every handler then does
    /// nothing.
    /// </summary>
    private EmployeePickerViewModel? ViewModel => DataContext as EmployeePickerViewModel;

    /// <summary>
    /// True while the box moves the highlight onto the list, so that selection is not taken as a
    /// choice.
    /// </summary>
    private bool _highlightingFromBox;

    private async void Box_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (ViewModel is { } viewModel)
            await viewModel.OpenAsync();
    }

    private void Box_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (ViewModel is not { } viewModel) return;

        switch (e.Key)
        {
            // Only the first row's container is focused; if it has not been generated yet the cast
            // yields null and focus stays in the box, but the key is still marked handled.
            case Key.Down:
                // Descendre dans la liste à partir du champ de saisie.
                if (viewModel.IsOpen && viewModel.Suggestions.Count > 0)
                {
                    _highlightingFromBox = true;
                    List.SelectedIndex = 0;
                    _highlightingFromBox = false;
                    (List.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem)?.Focus();
                    e.Handled = true;
                }
                break;

            case Key.Enter:
                // Entrée choisit la première correspondance.
                if (viewModel.IsOpen && viewModel.Suggestions.Count > 0)
                {
                    // Enter always takes the first suggestion, not the one highlighted in the
                    // list.
                    viewModel.Choose(viewModel.Suggestions[0]);
                    e.Handled = true;
                }
                break;

            case Key.Escape:
                // Échap referme la liste.
                if (viewModel.IsOpen)
                {
                    viewModel.IsOpen = false;
                    e.Handled = true;
                }
                break;
        }
    }

    private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Also ignores the null selection raised when the selection is cleared below, so choosing
        // never re-enters itself.
        if (_highlightingFromBox)
            return;
        if (List.SelectedItem is not EmployeeSummaryDto employee || ViewModel is not { } viewModel)
            return;

        viewModel.Choose(employee);

        // Rendre la liste disponible pour la prochaine recherche et ramener le clavier dans le champ.
        List.SelectedItem = null;
        Box.Focus();
        // Puts the caret after the chosen text so typing continues at the end.
        Box.CaretIndex = Box.Text.Length;
    }

    private void List_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Escape closes the popup and hands focus back to the box; otherwise focus would stay on
        // an item inside a closed popup.
        if (e.Key == Key.Escape && ViewModel is { } viewModel)
        {
            viewModel.IsOpen = false;
            Box.Focus();
            e.Handled = true;
        }
    }
}
