using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views
{
    /// <summary>Dialogue modal du chemin « bulletin pour un employé seul ».</summary>
    public partial class PayslipForEmployeeDialog : Window
    {
        public PayslipForEmployeeDialog(PayslipForEmployeeViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // Setting DialogResult closes the modal window and passes the view model's
            // confirmation to ShowDialog.
            viewModel.CloseRequested += (_, confirmed) => DialogResult = confirmed;
        }
    }
}
