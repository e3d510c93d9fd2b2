using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>Une commune à importer : sa ville, son code (celui de la télédéclaration de l'IR) et son nom.</summary>
public sealed record MunicipalityImportRow(string City, string Code, string Name);

/// <summary>Import des communes dans les tableaux de références.</summary>
public sealed record ImportMunicipalitiesCommand(IReadOnlyList<MunicipalityImportRow> Rows);

/// <summary>
/// Handler de <see cref="ImportMunicipalitiesCommand"/> : les villes manquantes d'abord, puis les
/// communes rattachées à leur ville ; une commune dont le code existe déjà est ignorée.
/// </summary>
public sealed class ImportMunicipalitiesCommandHandler(
    IReferenceItemRepository references,
    ICompanyScopeProvider companyScope) : IHandler<ImportMunicipalitiesCommand, ImportMunicipalitiesResultDto>
{
    public async Task<ImportMunicipalitiesResultDto> HandleAsync(ImportMunicipalitiesCommand command, CancellationToken cancellationToken = default)
    {
        var companyId = companyScope.CurrentCompanyId;
        var cities = (await references.ListAsync(ReferenceKind.City, cancellationToken))
            .GroupBy(c => c.Label.Trim(), StringComparer.CurrentCultureIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().Id, StringComparer.CurrentCultureIgnoreCase);
        var codes = (await references.ListAsync(ReferenceKind.Municipality, cancellationToken))
            .Where(m => m.Code is not null).Select(m => m.Code!).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var newCities = new List<ReferenceItem>();
        foreach (var city in command.Rows.Select(r => r.City.Trim()).Distinct(StringComparer.CurrentCultureIgnoreCase))
            if (!cities.ContainsKey(city))
            {
                var item = new ReferenceItem(companyId, ReferenceKind.City, null, city, null);
                newCities.Add(item);
                cities[city] = item.Id;
            }
        await references.SaveManyAsync(newCities, cancellationToken);

        var municipalities = new List<ReferenceItem>();
        var skipped = 0;
        foreach (var row in command.Rows)
        {
            if (!codes.Add(row.Code.Trim()))
            {
                skipped++;
                continue;
            }
            municipalities.Add(new ReferenceItem(companyId, ReferenceKind.Municipality, row.Code, row.Name, cities[row.City.Trim()]));
        }
        await references.SaveManyAsync(municipalities, cancellationToken);
        return new ImportMunicipalitiesResultDto(newCities.Count, municipalities.Count, skipped);
    }
}
