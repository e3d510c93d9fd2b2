/*
 * Wraps one or more periods with a layout so printing can treat them as one period: Single builds
 * a one-period ByEmployee range, and Label joins the first and last period labels when there are
 * several.
 */
using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.Services.Navigation;
using Dto = QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// Unite la plage : une période → comportement inchangé, plusieurs périodes → libellé combiné.
/// </summary>
public sealed record StatementRange(IReadOnlyList<Dto.PeriodDto> Periods, StatementLayout Layout)
{
    public static StatementRange Single(Dto.PeriodDto period) =>
        new([period], StatementLayout.ByEmployee);

    public bool IsSingle => Periods.Count == 1;

    public string Label => IsSingle ? Periods[0].Label
        : $"{Periods[0].Label} à {Periods[^1].Label}";

    /// <summary>
    /// Copies the first period but takes the last one's end date, so a January to March range
    /// yields January's start and March's end under the combined label.
    /// </summary>
    public Dto.PeriodDto AsPeriod() => Periods[0] with
    {
        Label = Label,
        StartDate = Periods[0].StartDate,
        EndDate = Periods[^1].EndDate,
    };
}
