using System.Reflection;
using System.Xml.Linq;
using QuadaNex.Application.Commands;

namespace QuadaNex.Infrastructure.Communes;

/// <summary>
/// Charge le référentiel des communes du Maroc à partir
/// de la ressource embarquée <c>QuadaNex.Communes.xml</c>. La ville officielle
/// d'une commune est déduite de son préfixe administratif :
/// « CASABLANCA-Anfa » → CASABLANCA, « Oued Laou » → la commune s'appelle elle-même.
/// </summary>
public static class CommuneCatalog
{
    private static IReadOnlyList<MunicipalityImportRow>? _all;

    /// <summary>
    /// The catalog is parsed on first read and cached for the life of the process.
    /// </summary>
    public static IReadOnlyList<MunicipalityImportRow> All =>
        _all ??= Parse(ReadResource());

    private static string ReadResource()
    {
        var asm = Assembly.GetExecutingAssembly();
        using var stream = asm.GetManifestResourceStream("QuadaNex.Communes.xml")
            ?? throw new InvalidOperationException("Le fichier des communes est introuvable.");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    public static IReadOnlyList<MunicipalityImportRow> Parse(string xml)
    {
        // Rows without a code or name, or whose name starts with '#', are dropped. For a duplicate
        // code (case-insensitive), the first row is kept.
        var raw = XDocument.Parse(xml)
            .Descendants("Communedb")
            .Select(e => (
                Code: ((string?)e.Element("Code"))?.Trim() ?? "",
                Name: Clean((string?)e.Element("Name"))))
            .Where(e => e.Code.Length > 0 && e.Name.Length > 0
                        && !e.Name.StartsWith('#'))
            .DistinctBy(e => e.Code, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Fréquence de chaque préfixe avant un tiret : un préfixe réellement
        // administratif appartient à plusieurs communes.
        var prefixes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // Each name counts once per dash position. For example, "A-B-C" adds one to "A" and one to
        // "A-B".
        foreach (var e in raw)
        {
            foreach (var prefix in Prefixes(e.Name))
            {
                prefixes[prefix] = prefixes.GetValueOrDefault(prefix) + 1;
            }
        }

        var result = new List<MunicipalityImportRow>();
        foreach (var e in raw)
        {
            string name = e.Name, city;
            // The "(M)" check is case-sensitive. Removing the last three characters turns "RABAT
            // (M)" into "RABAT".
            if (name.EndsWith("(M)", StringComparison.Ordinal))
            {
                // Chef-lieu officiel de la province / préfecture
                city = name[..^3].Trim();
            }
            else
            {
                // Préfixe le plus fréquent, puis le plus long
                city = Prefixes(name)
                    .Where(p => prefixes[p] > 1)
                    .OrderByDescending(p => prefixes[p])
                    .ThenByDescending(p => p.Length)
                    .FirstOrDefault() ?? name;
            }

            result.Add(new MunicipalityImportRow(city, e.Code, name));
        }

        return result;
    }

    /// <summary>
    /// Names that differ only in case fall into one group. The group keeps the spelling of the
    /// first row seen.
    /// </summary>
    public static IReadOnlyList<(string Name, int Count)> Cities(IEnumerable<MunicipalityImportRow> rows) =>
        rows.GroupBy(r => r.City, StringComparer.CurrentCultureIgnoreCase)
            .Select(g => (Name: g.Key, Count: g.Count()))
            .OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    private static IEnumerable<string> Prefixes(string name)
    {
        int i = name.IndexOf('-');
        // A dash at position 0 never makes a prefix. The loop ends when IndexOf returns -1.
        while (i > 0)
        {
            var p = name[..i].Trim();
            if (p.Length > 0) yield return p;
            i = name.IndexOf('-', i + 1);
        }
    }

    // Le source contient quelques doubles espaces ; on les normalise afin que
    // « NOUACEUR  -  Moulay Ali Cherif » se regroupe avec « … - … ».
    private static string Clean(string? name) =>
        string.Join(' ', (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries));
}
