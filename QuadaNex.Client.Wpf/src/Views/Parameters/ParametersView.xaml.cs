using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>
/// The single entry point to the payroll settings. Each category is a page of its own; this one only offers the
/// notebook tabs over them.
/// </summary>
public partial class ParametersView : UserControl
{
    public ParametersView(ParametersViewModel viewModel)
    {
        InitializeComponent();

        // The ViewModel is injected here, while the pages below take theirs from the tabs'
        // binding.
        DataContext = viewModel;
    }
}
