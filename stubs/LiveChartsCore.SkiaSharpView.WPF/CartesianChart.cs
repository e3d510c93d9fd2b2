// Stand-in for LiveChartsCore.SkiaSharpView.WPF.CartesianChart (package not served): not the real chart.
// It takes the same Series/XAxes/YAxes and shows the values as text.
using System.Windows;
using System.Windows.Controls;
using LiveChartsCore.Kernel.Sketches;

namespace LiveChartsCore.SkiaSharpView.WPF;

public class CartesianChart : Border
{
    private readonly TextBlock _text = new() { TextWrapping = TextWrapping.Wrap };

    public CartesianChart() => Child = _text;

    public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
        nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart), new PropertyMetadata(null, Changed));
    public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(
        nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null, Changed));
    public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
        nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null, Changed));

    public IEnumerable<ISeries>? Series
    {
        get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    public IEnumerable<ICartesianAxis>? XAxes
    {
        get => (IEnumerable<ICartesianAxis>?)GetValue(XAxesProperty);
        set => SetValue(XAxesProperty, value);
    }

    public IEnumerable<ICartesianAxis>? YAxes
    {
        get => (IEnumerable<ICartesianAxis>?)GetValue(YAxesProperty);
        set => SetValue(YAxesProperty, value);
    }

    private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var chart = (CartesianChart)d;
        chart._text.Text = ChartText.Describe(chart.Series, chart.XAxes, chart.YAxes);
    }
}
