/*
 * Asks for a termination date, which starts at today, and a trimmed reason; OK closes the window
 * only once a date is set.
 */
using System.Windows;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>La date et le motif de la sortie d'un salarié.</summary>
public partial class TerminationPromptWindow : Window
{
    public TerminationPromptWindow()
    {
        InitializeComponent();
        DateInput.SelectedDate = DateTime.Today;
    }

    /// <summary>
    /// Falls back to today if the date picker was cleared.
    /// </summary>
    public DateTime Date => DateInput.SelectedDate ?? DateTime.Today;

    public string Reason => ReasonInput.Text.Trim();

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (DateInput.SelectedDate is null)
        {
            ErrorText.Text = "Saisissez la date de sortie.";
            return;
        }

        DialogResult = true;
    }
}
