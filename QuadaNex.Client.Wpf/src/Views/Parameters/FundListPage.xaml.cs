using System.Windows;
using System.Windows.Controls;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>Les organismes sociaux : taux ou montants, parts salariale et patronale, comptes du journal.</summary>
public partial class FundListPage : UserControl
{
    public FundListPage()
    {
        InitializeComponent();
    }

    private void Delete_Click(object sender, RoutedEventArgs e) => ParameterDialogs.DeleteRow(this, sender);
}
