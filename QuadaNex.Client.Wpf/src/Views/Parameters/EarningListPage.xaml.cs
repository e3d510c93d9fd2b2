using System.Windows;
using System.Windows.Controls;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>Les indemnités et primes : une rubrique par ligne, avec ses régimes d'IR et de CNSS.</summary>
public partial class EarningListPage : UserControl
{
    public EarningListPage()
    {
        InitializeComponent();
    }

    private void Delete_Click(object sender, RoutedEventArgs e) => ParameterDialogs.DeleteRow(this, sender);
}
