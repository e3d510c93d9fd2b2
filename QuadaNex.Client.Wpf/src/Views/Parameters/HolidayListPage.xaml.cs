using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels.Parameters;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>The holidays listing : a date, a label, a recurring tickbox. A day already used on a payslip is switched off rather than deleted, which says so where the delete is offered.</summary>
public partial class HolidayListPage : UserControl
{
    public HolidayListPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The row comes from the clicked button's DataContext, so one handler serves every row of the
    /// grid; the confirmation and the delete itself are shared with the other listings.
    /// </summary>
    private void Delete_Click(object sender, RoutedEventArgs e) => ParameterDialogs.DeleteRow(this, sender);
}
