/*
 * Binds a payslip card to its view model and supplies the view model's two UI callbacks.
 * ShowTermination opens a SettlementDialog and Confirm opens a Yes/No box that defaults to Yes.
 * Both are owned by the window hosting this control, which is looked up when the callback runs.
 */
using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views
{
    public partial class PayslipCardView : UserControl
    {
        public PayslipCardView(PayslipCardViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.ShowTermination = editor => new SettlementDialog(editor) { Owner = Window.GetWindow(this) }.ShowDialog() == true;
            viewModel.Confirm = (message, title) =>
                MessageBox.Show(Window.GetWindow(this), message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes;
        }
    }
}
