using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Payroll;
using QuadaNex.Infrastructure.Mapping;

namespace QuadaNex.Infrastructure;

/// <summary>
/// Paramétrage légal et fiscal du Maroc, fourni en admin, typé par exercice de validité. Seed idempotent ; pour
/// le 2026 il s'ajoute au millésime déjà validé, l'antérieur restant en vigueur sur ses périodes.
/// </summary>
public static class LegalParametersSeed
{
    public const string Code2023To2024 = "MA-2023-2024";
    public const string Code2025 = "MA-2025";
    public const string Code2026 = "MA-2026";

    /// <summary>
    /// Both Set2026 and the promotion step use this value, so the new set's start and the day
    /// before it, which ends the prior set, stay adjacent.
    /// </summary>
    static readonly DateTime Start2026 = new(2026, 1, 1);

    /// <summary>Barème d'origine du millésime 2025 (IR 36 %/38 %, CSS capée), remplacé en 2026 : ré-indexé.</summary>
    static readonly CssRule FormerCss = new(10000m, 1.5m);

    /// <summary>Sources d'origine emportées à l'identique par les seeds : un écart signale une source saisie en admin.</summary>
    static readonly Dictionary<string, string> FormerSources = new()
    {
        [Code2023To2024] = "Barème IR repris de Smart-paie ; autres taux à valider",
        [Code2025] = "LF 2025 : barème IR repris de Smart-paie ; autres taux à valider"
    };

    static LegalParameters Set2023To2024() => new(
        Code2023To2024, "Maroc 2023-2024",
        new DateTime(2023, 1, 1), new DateTime(2024, 12, 31),
        "Barème art. 73-I CGI en vigueur jusqu'au 31/12/2024 ; SMIG décret 2.23.799",
        LegalDefaults.Scale2023To2024);

    static LegalParameters Set2025() => new(
        Code2025, "Maroc 2025",
        new DateTime(2025, 1, 1), new DateTime(2025, 12, 31),
        "LF 60-24 ; SMIG décret 2.24.1122", LegalDefaults.Scale2025);

    static LegalParameters Set2026() => new(
        Code2026, "Maroc 2026",
        Start2026, null,
        "LF 50-25 (barème 2025 inchangé, déduction 600 DH) ; SMIG décret 2.25.983", LegalDefaults.Scale2026);

    public static async Task SeedAsync(
        QuadaNexDbContext context,
        CancellationToken cancellationToken = default)
    {
        // Any row at all stops the seed, even one set entered in admin. Sets that are missing
        // after that are only added by UpgradeAsync.
        var exists = await context.LegalParameters.AnyAsync(cancellationToken).ConfigureAwait(false);
        if (exists)
        {
            return;
        }

        foreach (var set in new[] { Set2023To2024(), Set2025(), Set2026() })
        {
            set.MarkValidated();
            context.LegalParameters.Add(set.ToEntity());
        }

        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Remplace, dans tout jeu sème avant le 24/05/2026, le barème salarial du millésime 2025 (IR 36 %/38 %,
    /// CSS capée à 158 DH) par le barème 2025 réel (ré-indexé au PLF 2026), et y ajoute le millésime 2026 ;
    /// idempotent, promeut l'exercice en vigueur au 24/05/2026 si le 2025 y est encore son seul couvreur. Règle
    /// de limite : un ValidTo désigne le dernier jour inclus, le précédent au plus tard la veille — sans quoi la
    /// veille du 1er janvier se raccroche au millésime 2025 par le plus-jeune-début. N'y touche que les lignes
    /// que le seed a écrites à l'identique (barème d'origine, source canonique ou d'origine) : toute valeur ou
    /// déclaration saisie en admin est conservée — un bulletin épingle un exercice et le recalcul repart de ses
    /// paramètres, le changement de barème ne s'applique qu'à partir du 01/01/2026.
    /// </summary>
    public static async Task UpgradeAsync(
        QuadaNexDbContext context,
        CancellationToken cancellationToken = default)
    {
        var entities = await context.LegalParameters.ToListAsync(cancellationToken).ConfigureAwait(false);
        if (entities.Count == 0)
        {
            return;
        }

        // Every row touched in this run gets the same timestamp.
        var now = DateTime.UtcNow;
        var changed = false;

        foreach (var entity in entities.Where(e => FormerSources.ContainsKey(e.Code)))
        {
            var existing = entity.ToDomain();
            // Only rows still holding the original CSS rule are rewritten. The rewritten content
            // has no CSS, so a rerun skips them.
            if (existing.Content.Css != FormerCss)
            {
                continue;
            }

            // Seul le barème salarial remplacé : un CSS public ou des codes saisis en admin sont conservés.
            entity.ContentJson = new LegalParameters(existing.Code, existing.Label,
                existing.ValidFrom, existing.ValidTo, existing.Source,
                existing.Content with { Css = null }).ToEntity().ContentJson;
            // The source is reset only when it still equals the original seed text exactly, so a
            // source entered in admin is kept.
            if (entity.Source == FormerSources[entity.Code])
            {
                entity.Source = (entity.Code == Code2025 ? Set2025() : Set2023To2024()).Source;
            }

            entity.UpdatedAt = now;
            changed = true;
        }

        // SingleOrDefault throws if two rows match this open-ended 2025 shape.
        var prior = entities.SingleOrDefault(e => e.Code == Code2025
            && e.ValidFrom == new DateTime(2025, 1, 1) && e.ValidTo is null);
        // A null ValidTo counts as open-ended through DateTime.MaxValue.
        var covering2026 = entities
            .Where(e => (e.ValidTo ?? DateTime.MaxValue) >= Start2026).ToList();
        // Promotion happens only when the open 2025 set is the sole set reaching Start2026 and no
        // 2026 set exists. After that, the first test fails, so the step runs once.
        if (prior is not null && covering2026.Count == 1 && covering2026[0] == prior
            && entities.All(e => e.Code != Code2026))
        {
            // ValidTo is the last included day, so the prior set ends the day before the 2026 set
            // starts.
            prior.ValidTo = Start2026.AddDays(-1);
            prior.UpdatedAt = now;
            var set2026 = Set2026();
            set2026.MarkValidated();
            context.LegalParameters.Add(set2026.ToEntity());
            changed = true;
        }

        // Nothing is saved when no row changed, so a rerun writes nothing.
        if (changed)
        {
            await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
