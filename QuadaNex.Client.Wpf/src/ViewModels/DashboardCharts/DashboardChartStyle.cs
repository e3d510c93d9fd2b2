/*
 * Builds LiveCharts 2 axes and series (columns, stacked columns, solid and dashed lines,
 * horizontal rows, doughnut slices) from decimal data. Each factory converts the values to doubles
 * for plotting. Its tooltip formatter casts the plotted double back to decimal before handing it
 * to the caller's format function. The only state the factories share is the readonly colours, and
 * each call returns a new series with its own value list. ValueAxis derives its limits from the
 * data, and Compact supplies its abbreviated tick labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;

namespace QuadaNex.Client.Wpf.ViewModels.DashboardCharts;

/// <summary>
/// Shared LiveCharts 2 styling for the dashboard charts. The factories here
/// build the series and axis definitions so the charts stay consistent in
/// colour and typography.
/// </summary>
internal static class DashboardChartStyle
{
    /// <summary>
    /// Muted paints the axis label text in both axis factories, and Grid is used only for the value
    /// axis separator lines.
    /// </summary>
    static readonly SKColor Muted = SKColor.Parse("#6B7280");
    static readonly SKColor Grid = SKColor.Parse("#E5E7EB");

    /// <summary>Palette: gross wage, employer cost, net, tax, social charges, previous year.</summary>
    public static readonly SKColor Gross = SKColor.Parse("#F8A21A"); // yellow
    public static readonly SKColor EmployerCost = SKColor.Parse("#2A78D6"); // blue
    public static readonly SKColor Net = SKColor.Parse("#1BAF7A"); // green
    public static readonly SKColor Tax = SKColor.Parse("#EB6834"); // orange
    public static readonly SKColor Social = SKColor.Parse("#7C5CD6"); // purple
    public static readonly SKColor PreviousYear = SKColor.Parse("#9CA3AF"); // grey

    /// <summary>
    /// Labels match data points by index, so the list should line up with the series values.
    /// MinStep 1 with ForceStepToMin makes every label draw rather than letting the axis skip some.
    /// Separators and ticks are off, so only the value axis draws grid lines.
    /// </summary>
    public static Axis CategoryAxis(IList<string> labels, double textSize = 12)
        => new()
        {
            Labels = labels,
            LabelsPaint = new SolidColorPaint(Muted),
            TextSize = textSize,
            SeparatorsPaint = null,
            TicksPaint = null,
            MinStep = 1,
            ForceStepToMin = true,
        };

    /// <summary>
    /// Null or empty values give a min and max of 0, which leaves MinLimit at 0 and MaxLimit null
    /// so the top autoscales.
    /// </summary>
    public static Axis ValueAxis(IEnumerable<decimal>? values = null, double headroom = 0)
    {
        // The values are materialised once so that Count, Min and Max do not enumerate the source
        // again.
        var numbers = (values ?? Enumerable.Empty<decimal>()).Select(v => (double)v).ToList();
        // min is clamped to at most 0, so it is negative only when some value is negative: values
        // 5 and 12 give 0, while -3 and 8 give -3.
        var min = numbers.Count == 0 ? 0 : System.Math.Min(0, numbers.Min());
        var max = numbers.Count == 0 ? 0 : numbers.Max();

        // A null MinLimit lets bars below zero show instead of being clipped at 0. With headroom
        // 0.1 and a max of 200, MaxLimit becomes 220. A zero headroom, or a max that is not
        // positive, leaves MaxLimit null.
        return new Axis
        {
            Labeler = value => Compact(value),
            LabelsPaint = new SolidColorPaint(Muted),
            TextSize = 12,
            SeparatorsPaint = new SolidColorPaint(Grid) { StrokeThickness = 1 },
            TicksPaint = null,
            MinLimit = min < 0 ? null : 0,
            MaxLimit = headroom > 0 && max > 0 ? max * (1 + headroom) : null,
        };
    }

    /// <summary>
    /// Bars are capped at 22 units wide and get rounded corners. The tooltip shows the caller's
    /// formatting of the bar's value rather than the raw double.
    /// </summary>
    public static ColumnSeries<double> Columns(string name, IEnumerable<decimal> values, SKColor color, Func<decimal, string> format)
        => new()
        {
            Name = name,
            Values = values.Select(v => (double)v).ToList(),
            Fill = new SolidColorPaint(color),
            Stroke = null,
            MaxBarWidth = 22,
            Padding = 2,
            Rx = 4,
            Ry = 4,
            YToolTipLabelFormatter = point => format((decimal)point.Coordinate.PrimaryValue),
        };

    /// <summary>
    /// This has the same shape as Columns, but with wider bars, smaller corner radii and no padding
    /// setting.
    /// </summary>
    public static StackedColumnSeries<double> Stacked(string name, IEnumerable<decimal> values, SKColor color, Func<decimal, string> format)
        => new()
        {
            Name = name,
            Values = values.Select(v => (double)v).ToList(),
            Fill = new SolidColorPaint(color),
            Stroke = null,
            MaxBarWidth = 26,
            Rx = 3,
            Ry = 3,
            YToolTipLabelFormatter = point => format((decimal)point.Coordinate.PrimaryValue),
        };

    /// <summary>Dashed line with white-filled, stroked markers.</summary>
    public static LineSeries<double> DashedLine(string name, IEnumerable<decimal> values, SKColor color, Func<decimal, string> format)
        => new()
        {
            Name = name,
            Values = values.Select(v => (double)v).ToList(),
            Fill = null,
            Stroke = new SolidColorPaint(color, 2) { PathEffect = new DashEffect(new[] { 6f, 4f }) },
            GeometrySize = 8,
            GeometryFill = new SolidColorPaint(SKColors.White),
            GeometryStroke = new SolidColorPaint(color, 2),
            LineSmoothness = 0,
            YToolTipLabelFormatter = point => format((decimal)point.Coordinate.PrimaryValue),
        };

    /// <summary>Solid line with white-filled, stroked markers.</summary>
    public static LineSeries<double> Line(string name, IEnumerable<decimal> values, SKColor color, Func<decimal, string> format)
        => new()
        {
            Name = name,
            Values = values.Select(v => (double)v).ToList(),
            Fill = null,
            Stroke = new SolidColorPaint(color, 2),
            GeometrySize = 8,
            GeometryFill = new SolidColorPaint(SKColors.White),
            GeometryStroke = new SolidColorPaint(color, 2),
            LineSmoothness = 0,
            YToolTipLabelFormatter = point => format((decimal)point.Coordinate.PrimaryValue),
        };

    /// <summary>Horizontal bar — category labels run down the left.</summary>
    public static RowSeries<double> Rows(string name, IEnumerable<decimal> values, SKColor color, Func<decimal, string> format, Func<decimal, string> label)
        => new()
        {
            Name = name,
            Values = values.Select(v => (double)v).ToList(),
            Fill = new SolidColorPaint(color),
            Stroke = null,
            MaxBarWidth = 18,
            Rx = 4,
            Ry = 4,
            DataLabelsPaint = new SolidColorPaint(SKColor.Parse("#374151")),
            DataLabelsSize = 11,
            DataLabelsPosition = DataLabelsPosition.Top,
            DataLabelsFormatter = point => label((decimal)point.Coordinate.PrimaryValue),
            XToolTipLabelFormatter = point => format((decimal)point.Coordinate.PrimaryValue),
        };

    /// <summary>
    /// A doughnut slice. A <c>PieSeries</c> with an inner radius renders as a
    /// doughnut; the data label shows the slice's share of the total.
    /// </summary>
    public static PieSeries<double> Slice(string name, decimal value, SKColor color, Func<decimal, string> format)
        => new()
        {
            Name = name,
            Values = new[] { (double)value },
            Fill = new SolidColorPaint(color),
            Stroke = new SolidColorPaint(SKColors.White, 2),
            InnerRadius = 70,
            DataLabelsPaint = new SolidColorPaint(SKColors.White),
            DataLabelsSize = 12,
            DataLabelsPosition = PolarLabelsPosition.Middle,
            DataLabelsFormatter = point =>
            {
                // StackedValue.Total is the total the slice's share is taken from. When it is
                // missing or zero the label stays blank, which avoids dividing by zero.
                var total = point.StackedValue?.Total ?? 0;
                // A slice of 30 out of a total of 120 gives 0.25, which "P0" renders as a whole
                // percentage (25 %), with spacing set by the current culture.
                return total > 0 ? (point.Coordinate.PrimaryValue / total).ToString("P0", CultureInfo.CurrentCulture) : string.Empty;
            },
            ToolTipLabelFormatter = point => format((decimal)point.Coordinate.PrimaryValue) ?? string.Empty,
        };

    /// <summary>
    /// The thresholds test the absolute value, so negative numbers are abbreviated too: -2,500
    /// becomes "-2.5 k".
    /// </summary>
    public static string Compact(double value)
    {
        var absolute = System.Math.Abs(value);
        // "0.#" keeps at most one decimal, so 1,234,567 gives "1.2 M" and 1,000,000 gives "1 M".
        if (absolute >= 1_000_000)
            return (value / 1_000_000).ToString("0.#", CultureInfo.CurrentCulture) + " M";
        // Rounding can reach the next unit's threshold without switching suffix: 999,960 divides
        // to 999.96 and shows "1000 k".
        if (absolute >= 1_000)
            return (value / 1_000).ToString("0.#", CultureInfo.CurrentCulture) + " k";
        // Values below 1,000 keep up to two decimals, so 12.5 stays "12.5" and 7 stays "7".
        return value.ToString("0.##", CultureInfo.CurrentCulture);
    }
}
