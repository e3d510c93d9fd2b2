/*
 * Editable reference-table row that loads from a DTO and converts back into a save command. Its
 * setters go through the base Set.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.ViewModels;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>Ligne éditable d'une table de référence, convertible en commande d'enregistrement.</summary>
public sealed class ReferenceRow : EditableRow
{
    private string _code = string.Empty;

    private string _label = string.Empty;
    private Guid? _parentId;

    public string Code
    {
        get => _code;
        // Null is stored as an empty string, so bindings and the blank check in ToCommand never
        // see null.
        set => Set(ref _code, value ?? string.Empty);
    }

    public string Label
    {
        get => _label;
        set => Set(ref _label, value ?? string.Empty);
    }

    public Guid? ParentId
    {
        get => _parentId;
        set => Set(ref _parentId, value);
    }

    /// <summary>
    /// IsDirty is assigned after the other properties, so a freshly loaded row starts clean
    /// whatever the setters above do.
    /// </summary>
    public static ReferenceRow From(ReferenceItemDto i) => new()
    {
        Id = i.Id,
        Code = i.Code ?? string.Empty,
        Label = i.Label,
        ParentId = i.ParentId,
        IsDirty = false
    };

    /// <summary>
    /// A blank code is sent as null and any other code is trimmed, so "  AB " becomes "AB". The
    /// label is sent untrimmed.
    /// </summary>
    public SaveReferenceItemCommand ToCommand(ReferenceKind kind) => new(
        Id, kind,
        string.IsNullOrWhiteSpace(Code) ? null : Code.Trim(),
        Label, ParentId);
}
