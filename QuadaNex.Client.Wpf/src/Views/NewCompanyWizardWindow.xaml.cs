/*
 * Hosts a step-by-step company creation wizard whose state and rules live in the view model. Next
 * asks the view model to validate the current step and shows the error if there is one. On the
 * Exercice step it closes with true, and otherwise it advances. Back hides the error and steps
 * back. Request builds the result from the view model each time it is read.
 */
using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views
{
    public partial class NewCompanyWizardWindow : Window
    {
        private readonly NewCompanyWizardViewModel _viewModel;

        public NewCompanyWizardWindow(NewCompanyWizardViewModel viewModel)
        {
            InitializeComponent();
            DataContext = _viewModel = viewModel;
            Loaded += (_, _) => NameBox.Focus();
        }

        public NewCompanyRequest Request => _viewModel.ToRequest();

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            var error = _viewModel.Validate();
            if (error != null)
            {
                ErrorText.Text = error;
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            ErrorText.Visibility = Visibility.Collapsed;

            if (_viewModel.IsExerciceStep)
            {
                DialogResult = true;
                return;
            }
            _viewModel.GoNext();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ErrorText.Visibility = Visibility.Collapsed;
            _viewModel.GoBack();
        }
    }
}
