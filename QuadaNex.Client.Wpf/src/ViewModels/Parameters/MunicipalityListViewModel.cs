/*
 * Edits the list of municipalities through the shared editable-list base, with one ReferenceRow
 * per municipality. Loading first refills Cities, so each row can be linked to a parent city, and
 * then returns the municipality rows. The base class calls Check before saving. Saving and
 * deleting go through the parameters service, and ReportImport summarises a bulk import before
 * triggering a refresh.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
///     Les communes, avec la ville à laquelle chacune est rattachée : c'est le code commune de
///     l'adresse d'un salarié dans la télédéclaration IR.
/// </summary>
public sealed class MunicipalityListViewModel(
    IParametersService service,
    INotificationService notifications,
    ClientAccess access) : EditableListViewModel<ReferenceRow>(notifications, access)
{
    public IParametersService Service => service;

    public override string Title => "Communes";

    public ObservableCollection<ReferenceItemDto> Cities { get; } = [];

    /// <summary>
    /// A new row starts dirty. A city is preselected only when exactly one exists; otherwise
    /// ParentId stays null and Check asks the user to choose one.
    /// </summary>
    protected override ReferenceRow CreateRow() => new()
    {
        IsDirty = true,
        ParentId = Cities.Count == 1 ? Cities[0].Id : null
    };

    public override string Subtitle =>
        "Communes rattachées aux villes, avec leur code : c'est le code commune de l'adresse " +
        "des salariés dans la télédéclaration de l'IR (état 9421).";

    protected override async Task<IEnumerable<ReferenceRow>> LoadRowsAsync()
    {
        // Cities is filled before the municipality rows are returned, so the city list is in place
        // when the rows are loaded.
        Cities.Clear();
        foreach (var city in await service.GetReferenceItemsAsync(ReferenceKind.City))
        {
            Cities.Add(city);
        }

        var municipalities = await service.GetReferenceItemsAsync(ReferenceKind.Municipality);
        return municipalities.Select(ReferenceRow.From);
    }

    /// <summary>
    /// Checks label, then code, then city, and returns the first failure. Null means the row is
    /// valid.
    /// </summary>
    protected override string? Check(ReferenceRow row)
    {
        if (string.IsNullOrWhiteSpace(row.Label))
        {
            return "Chaque commune doit avoir un libellé.";
        }

        if (string.IsNullOrWhiteSpace(row.Code))
        {
            return "« " + row.Label + " » : saisissez le code commune.";
        }

        return row.ParentId is null
            ? $"« {row.Label} » : choisissez la ville (à créer d'abord dans « {"Villes"} »)."
            : null;
    }

    protected override async Task SaveRowAsync(ReferenceRow row)
    {
        // Copies back the Id, label and code the service returns, so a new row gets its Id here. A
        // null code becomes an empty string.
        var saved = await service.SaveReferenceItemAsync(row.ToCommand(ReferenceKind.Municipality));
        row.Id = saved.Id;
        row.Label = saved.Label;
        row.Code = saved.Code ?? string.Empty;
    }

    protected override async Task<bool> DeleteRowAsync(ReferenceRow row)
    {
        // Relies on the row having an Id, meaning it has already been saved. Success is reported
        // by returning true.
        await service.DeleteReferenceItemAsync(row.Id!.Value);
        return true;
    }

    protected override string Describe(ReferenceRow row) => row.Label;

    public void ReportImport(ImportMunicipalitiesResultDto result)
    {
        // With no cities or municipalities added, the message says everything was already present.
        // With 2 cities, 5 municipalities and 1 skipped, it reads "2 ville(s) et 5 commune(s)
        // ajoutée(s), 1 déjà présente(s) ou ignorée(s)."
        Notifications.Success(
            result.MunicipalitiesAdded == 0 && result.CitiesAdded == 0
                ? "Toutes ces villes et communes figuraient déjà dans le paramétrage."
                : $"{result.CitiesAdded} ville(s) et {result.MunicipalitiesAdded} commune(s) ajoutée(s)"
                  + (result.Skipped > 0 ? $", {result.Skipped} déjà présente(s) ou ignorée(s)." : "."),
            Title);
        // Reloads cities and municipalities through the base refresh so the imported entries
        // appear.
        RefreshCommand.Execute(null);
    }
}
