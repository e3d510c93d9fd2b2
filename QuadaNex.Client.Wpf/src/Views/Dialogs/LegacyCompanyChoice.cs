using QuadaNex.Application.Dto;
using QuadaNex.Infrastructure.Legacy;
using WpfControls = System.Windows.Controls;

namespace QuadaNex.Client.Wpf.Views.Dialogs;

/// <summary>Sociétés SmartRH incluses dans l'import, avec la case à cocher de l'assistant.</summary>
public sealed class LegacyCompanyChoice : Smartmill.Sdk.Wpf.Utils.ObservableBase
{
    /// <summary>
    /// Checked by default, so every company is imported unless it is unticked.
    /// </summary>
    private bool _isSelected = true;
    public LegacyCompanyChoice(LegacyCompanySummary company) => Company = company;
    public LegacyCompanySummary Company { get; }
    /// <summary>
    /// Exposes the company name directly for the wizard's binding.
    /// </summary>
    public string Name => Company.Name;
    public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }
}
