using System.Runtime.CompilerServices;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Notifications;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>One bracket of a scale ; an empty upper bound means no upper limit.</summary>
public sealed class BracketRow
{
    /// <summary>
    /// Null is the open top bracket; for example, a last row with no bound covers every income
    /// above the previous one.
    /// </summary>
    public decimal? UpTo { get; set; }
    public decimal Rate { get; set; }
    public decimal Deduction { get; set; }
}

/// <summary>One level of the pro rata costs ladder ; empty means no upper limit.</summary>
public sealed class ExpenseRow
{
    /// <summary>
    /// Null marks the last level, with no upper gross.
    /// </summary>
    public decimal? UpToAnnualGross { get; set; }
    public decimal Rate { get; set; }
    public decimal AnnualCap { get; set; }

    /// <summary>The regime of the level.</summary>
    public string Regime { get; set; } = "DEFAULT";
}

/// <summary>One level of the seniority ladder.</summary>
public sealed class SeniorityRow
{
    /// <summary>
    /// Lower bound in years of service from which the rate applies.
    /// </summary>
    public decimal OverYears { get; set; }
    public decimal Rate { get; set; }
}
