using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace QuadaNex.Client.Wpf.Services;

/// <summary>
/// Valide les cellules DataGrid encore ouvertes avant un enregistrement.
/// </summary>
public static class PendingEdits
{
    /// <summary>
    /// Valide les liaisons encore en cours sur le champ focalisé ou les grilles ouvertes.
    /// </summary>
    public static void Commit()
    {
        // Only the focused field is pushed first; a focused DatePicker is looked up through its
        // ancestors because focus sits on an inner part.
        // Un DatePicker se lie sur SelectedDate, pas sur Text : une date tapée au clavier doit
        // atteindre la propriété liée sans attendre la perte de focus.
        DatePicker? datePicker = Keyboard.FocusedElement is DependencyObject focusedElement
            ? FindParent<DatePicker>(focusedElement)
            : null;
        if (datePicker is not null
            && BindingOperations.GetBindingExpression(datePicker, DatePicker.SelectedDateProperty) is { } dateBinding)
        {
            dateBinding.UpdateSource();
        }
        else if (Keyboard.FocusedElement is TextBox textBox)
        {
            BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty)?.UpdateSource();
        }

        if (System.Windows.Application.Current is not { } app)
        {
            return;
        }

        // Every open window is scanned, not only the active one, so a save triggered from one
        // window also commits grids open in others.
        foreach (Window window in app.Windows)
        {
            foreach (DataGrid grid in Descendants<DataGrid>(window))
            {
                // Committing the row closes the cell editor too; rows whose binding group is still
                // dirty afterwards are committed one by one below.
                grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);

                foreach (DataGridRow row in Descendants<DataGridRow>(grid))
                {
                    if (row.BindingGroup is { IsDirty: true } bindingGroup)
                    {
                        bindingGroup.CommitEdit();
                    }
                }
            }
        }

        // Les champs de saisie encore modifiés dans les fenêtres ouvertes poussent leur valeur vers la source.
        foreach (object window in app.Windows)
        {
            // The cast assumes Application.Windows only ever holds Window instances.
            foreach (TextBox? editedTextBox in Descendants<TextBox>((Window)window))
            {
                BindingExpression? textBinding = BindingOperations.GetBindingExpression(editedTextBox, TextBox.TextProperty);
                if (textBinding is not null && textBinding.IsDirty)
                {
                    textBinding.UpdateSource();
                }
            }
        }
    }

    private static T? FindParent<T>(DependencyObject element) where T : DependencyObject
    {
        for (DependencyObject? current = element; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is T typed)
            {
                return typed;
            }
        }

        return null;
    }

    private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
    {
        // The child count is re-read on each pass, and the walk is lazy, so the tree is visited
        // only as far as the caller enumerates.
        for (int index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(root, index);
            if (child is T typedChild)
            {
                yield return typedChild;
            }

            foreach (T descendant in Descendants<T>(child))
            {
                yield return descendant;
            }
        }
    }
}
