using System;
using System.Globalization;

namespace QuadaNex.Client.Wpf.ViewModels.DashboardCharts;

/// <summary>
/// KPI de tableau de bord : libellé, valeur affichée, et comparaison à la même période l'an
/// dernier (N-1) quand elle est demandée.
/// </summary>
public sealed record DashboardKpi(
    string Label,
    string Value,
    string? Variation,
    KpiTrend Trend,
    string Detail)
{
    /// <summary>Construit un KPI N et, si <paramref name="compare"/>, sa variation vs N-1.
    /// <paramref name="higherIsBetter"/> pilote la coloration à la hausse (favorable) / à la baisse (défavorable) ;
    /// null = neutre.</summary>
    public static DashboardKpi Create(string label, string value, decimal current, decimal previous, bool compare, string detail, bool? higherIsBetter = null)
    {
        if (!compare) return new DashboardKpi(label, value, null, KpiTrend.None, detail);
        // A zero base has no meaningful percentage, so the comparison is shown as a dash rather
        // than dividing by zero.
        if (previous == 0m) return new DashboardKpi(label, value, "N-1 : —", KpiTrend.None, detail);
        // Dividing by the absolute base keeps the sign tied to the direction of change even when
        // N-1 is negative: from -200 to -100 gives +50 %, an upward move.
        var pct = (current - previous) * 100m / Math.Abs(previous);
        var arrow = pct > 0 ? "▲" : pct < 0 ? "▼" : "=";
        var text = arrow + " " + Math.Abs(pct).ToString("N1", CultureInfo.CurrentCulture) + " % vs N-1";
        // A zero change, or a KPI with no stated direction, is never coloured favourable or
        // unfavourable.
        var trend = pct == 0m || higherIsBetter is null ? KpiTrend.Neutral
            : (pct > 0m) == higherIsBetter.Value ? KpiTrend.Good : KpiTrend.Bad;
        return new DashboardKpi(label, value, text, trend, detail);
    }
}
