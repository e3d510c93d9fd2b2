// Stand-in for LiveChartsCore.SkiaSharpView.WPF.PieChart (package not served): not the real chart.
// It takes the same Series and shows each slice as a line of text.
using System.Windows;
using System.Windows.Controls;

namespace LiveChartsCore.SkiaSharpView.WPF;

public class PieChart : Border
{
    private readonly TextBlock _text = new() { TextWrapping = TextWrapping.Wrap };

    public PieChart() => Child = _text;

    public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
        nameof(Series), typeof(IEnumerable<ISeries>), typeof(PieChart),
        new PropertyMetadata(null, (d, _) => ((PieChart)d)._text.Text = ChartText.DescribeSlices(((PieChart)d).Series)));

    public IEnumerable<ISeries>? Series
    {
        get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }
}
