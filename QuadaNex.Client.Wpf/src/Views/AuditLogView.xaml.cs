using System.Windows.Controls;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Le journal d'audit : qui a fait quoi, filtré par dates et par texte.</summary>
public partial class AuditLogView : UserControl
{
    public AuditLogView(AuditLogViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
