/*
 * Lists the employees' home loans. Each DTO from the service is wrapped in a HomeLoanItem. The
 * base list class handles search, creation, editing and deletion through these overrides, which
 * hand the item's DTO either to a HomeLoanEditorViewModel or to the service's delete call.
 */
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Liste des <b>crédits logement</b> des salariés. Données de paramétrage : pas de cycle validé/annulé.</summary>
public sealed class HomeLoanListViewModel : RecordListViewModel<HomeLoanItem>
{
    private readonly IHomeLoanService _service;
    private readonly IEmployeeService _employees;

    public HomeLoanListViewModel(IHomeLoanService service, IEmployeeService employees, INotificationService notifications, ClientAccess access)
        : base(notifications, access)
    {
        _service = service;
        _employees = employees;
    }

    public override string Title => "Crédit logement";
    public override string NewLabel => "Nouveau crédit";
    public override string SearchPlaceholder => "Rechercher un salarié, une banque…";
    protected override string EmptyText => "Aucun crédit logement. Cliquez sur « Nouveau crédit » : les intérêts de chaque échéance seront déduits du net imposable.";

    protected override async Task<IEnumerable<HomeLoanItem>> LoadItemsAsync()
        => (await _service.GetHomeLoansAsync()).Select(l => new HomeLoanItem(l));

    /// <summary>
    /// The search text matches on the employee name, the lender or the type label; any one of them
    /// is enough.
    /// </summary>
    protected override bool Matches(HomeLoanItem item, string text)
        => Contains(item.EmployeeName, text) || Contains(item.Lender, text) || Contains(item.TypeLabel, text);

    /// <summary>
    /// A null item opens a blank editor for a new loan; otherwise the item's DTO fills the editor.
    /// </summary>
    protected override EditorViewModel CreateEditor(HomeLoanItem? item)
        => new HomeLoanEditorViewModel(_service, _employees, item?.Dto);

    /// <summary>
    /// Deletion goes by the id of the DTO behind the item.
    /// </summary>
    protected override Task DeleteItemAsync(HomeLoanItem item) => _service.DeleteAsync(item.Dto.Id);
    protected override string Describe(HomeLoanItem item) => "le crédit logement de " + item.EmployeeName;
}
