// Stand-in for LiveChartsCore.SkiaSharpView.WPF (package not served): not the real chart library.
// It turns the series that a chart is given into lines of text.
using System.Collections;
using System.Text;
using LiveChartsCore.Kernel.Sketches;

namespace LiveChartsCore.SkiaSharpView.WPF;

internal static class ChartText
{
    /// <summary>
    /// Une ligne par série : « Nom : libellé = valeur ; … », libellés pris sur le premier axe X, ou Y
    /// pour des barres horizontales.
    /// </summary>
    public static string Describe(IEnumerable<ISeries>? series, IEnumerable<ICartesianAxis>? xAxes, IEnumerable<ICartesianAxis>? yAxes)
    {
        var labels = xAxes?.FirstOrDefault()?.Labels ?? yAxes?.FirstOrDefault()?.Labels;
        var text = new StringBuilder();
        foreach (var one in series ?? [])
        {
            var values = Values(one.Values);
            var parts = values.Select((value, index) =>
                labels is not null && index < labels.Count ? $"{labels[index]} = {value}" : value);
            text.AppendLine($"{one.Name ?? "Série"} : {string.Join(" ; ", parts)}");
        }
        return text.ToString().TrimEnd();
    }

    /// <summary>Une ligne par part : « Nom : valeur ».</summary>
    public static string DescribeSlices(IEnumerable<ISeries>? series)
    {
        var text = new StringBuilder();
        foreach (var one in series ?? [])
        {
            text.AppendLine($"{one.Name ?? "Part"} : {string.Join(" ; ", Values(one.Values))}");
        }
        return text.ToString().TrimEnd();
    }

    private static List<string> Values(IEnumerable? values) =>
        values?.Cast<object?>().Select(value => value?.ToString() ?? "—").ToList() ?? [];
}
