/*
 * Binds the migration view-model and supplies its Confirm callback as a Yes/No warning box owned
 * by this window, with No as the default answer.
 */
using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;
using MessageBox = System.Windows.MessageBox;

namespace QuadaNex.Client.Wpf.Views;

public partial class LegacyMigrationDialog : Window
{
    public LegacyMigrationDialog(LegacyMigrationViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.Confirm = (message, title) =>
            MessageBox.Show(this, message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes;
    }
}
