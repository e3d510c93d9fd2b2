using System.Windows.Controls;

namespace QuadaNex.Client.Wpf.Views.Parameters;

/// <summary>Les comptes du journal de paie : une liste fixe, dont seul le compte se modifie.</summary>
public partial class AccountListPage : UserControl
{
    public AccountListPage()
    {
        InitializeComponent();
    }
}
