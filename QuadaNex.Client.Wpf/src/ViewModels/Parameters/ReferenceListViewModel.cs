/*
 * Loads, checks, saves and deletes label-only reference items of one fixed kind through the
 * parameters service, with title, subtitle, empty message and noun all given by the caller. Loaded
 * items become rows through ReferenceRow.From, and each save writes the service's returned id and
 * label back onto the row.
 */
using System.Threading.Tasks;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// Vue Paramétrage commune aux référentiels qui ne portent qu'un libellé.
/// Tout le comportement (ajout, modification, suppression, enregistrement) vient de
/// <see cref="EditableListViewModel{TRow}"/> ; cette classe ne fournit que le chargement, les règles de
/// validation et la description affichée.
/// </summary>
public sealed class ReferenceListViewModel : EditableListViewModel<ReferenceRow>
{
    readonly ReferenceKind _kind;
    readonly string _title;
    readonly string _subtitle;
    readonly string _emptyMessage;
    readonly string _noun;
    readonly IParametersService _service;

    public ReferenceListViewModel(ReferenceKind kind, string title, string subtitle, string emptyMessage,
        string noun, IParametersService service, INotificationService notifications, ClientAccess access)
        : base(notifications, access)
    {
        _kind = kind;
        _title = title;
        _subtitle = subtitle;
        _emptyMessage = emptyMessage;
        _noun = noun;
        _service = service;
    }

    public override string Title => _title;

    public override string Subtitle => _subtitle;

    public string EmptyMessage => _emptyMessage;

    /// <summary>
    /// A new row starts with IsDirty set, so it counts as changed before any label is entered.
    /// </summary>
    protected override ReferenceRow CreateRow() => new() { IsDirty = true };

    protected override async Task<IEnumerable<ReferenceRow>> LoadRowsAsync()
    {
        var items = await _service.GetReferenceItemsAsync(_kind);
        return items.Select(ReferenceRow.From);
    }

    /// <summary>
    /// A blank or whitespace-only label yields an error message built from the constructor's noun;
    /// a null result means the row passes.
    /// </summary>
    protected override string? Check(ReferenceRow row)
        => string.IsNullOrWhiteSpace(row.Label) ? $"Chaque {_noun} doit avoir un libellé." : null;

    protected override async Task SaveRowAsync(ReferenceRow row)
    {
        // The id and label come back from the service, so a new row receives its assigned id and
        // the label as stored.
        ReferenceItemDto saved = await _service.SaveReferenceItemAsync(row.ToCommand(_kind));
        row.Id = saved.Id;
        row.Label = saved.Label;
    }

    protected override async Task<bool> DeleteRowAsync(ReferenceRow row)
    {
        // The id is read with the null-forgiving operator, so the row is assumed to have one; true
        // is returned once the call completes without throwing.
        await _service.DeleteReferenceItemAsync(row.Id!.Value);
        return true;
    }

    protected override string Describe(ReferenceRow row) => row.Label;
}
