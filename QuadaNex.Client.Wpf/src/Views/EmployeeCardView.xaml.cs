/*
 * Shows an employee card in a tab and gives its view model the dialogs it calls for: confirmation,
 * termination prompt, salary simulation and loan list. Each dialog is owned by the window that
 * contains this control.
 */
using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>La fiche d'un salarié, en onglet.</summary>
public partial class EmployeeCardView : UserControl
{
    public EmployeeCardView(EmployeeCardViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.Confirm = (message, title) => ViewDialogs.Confirm(this, message, title);
        viewModel.AskTermination = () =>
        {
            // The view model gets the entered date and reason as a tuple, or null when the prompt
            // is cancelled.
            var dialog = new TerminationPromptWindow { Owner = Window.GetWindow(this) };
            return dialog.ShowDialog() == true ? (dialog.Date, dialog.Reason) : null;
        };
        viewModel.ShowSimulation = simulation =>
            new SalarySimulationDialog(simulation) { Owner = Window.GetWindow(this) }.ShowDialog() == true;
        viewModel.ShowLoans = (loans, title) => ViewDialogs.ShowLoans(this, loans, title);
    }
}
