using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Modal IRPP monthly payment schedule for one employee.</summary>
public partial class IncomeTaxPaymentsDialog : Window
{
    /// <summary>
    /// The dialog holds no logic of its own; everything it shows comes from the view-model bound as
    /// its data context.
    /// </summary>
    public IncomeTaxPaymentsDialog(IncomeTaxPaymentsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
