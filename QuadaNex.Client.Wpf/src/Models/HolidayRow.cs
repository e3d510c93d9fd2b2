using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Ligne de la grille des jours fériés : un <see cref="PublicHolidayDto"/>
/// aplati, avec une <see cref="EndDate"/> éditable en plus
/// d'<see cref="StartDate"/>.
/// </summary>
/// <remarks>
/// `StartDate`/`EndDate` sont nullables le temps d'une ligne vierge ; sans
/// fin, <see cref="ToCommand"/> reprend la date de début.
/// </remarks>
public sealed class HolidayRow : EditableRow
{
    private string _label = string.Empty;
    private DateTime? _startDate;
    private DateTime? _endDate;

    public string Label
    {
        get => _label;
        set => Set(ref _label, value ?? string.Empty);
    }

    public DateTime? StartDate
    {
        get => _startDate;
        set => Set(ref _startDate, value);
    }

    public DateTime? EndDate
    {
        get => _endDate;
        set => Set(ref _endDate, value);
    }

    /// <summary>
    /// Clears the dirty flag last, after the setters above have marked the row modified.
    /// </summary>
    public static HolidayRow From(PublicHolidayDto h) => new()
    {
        Id = h.Id,
        Label = h.Label,
        StartDate = h.StartDate,
        EndDate = h.EndDate,
        IsDirty = false,
    };

    public SavePublicHolidayCommand ToCommand()
    {
        // A blank row has no start date and cannot be saved.
        if (StartDate is not DateTime start)
        {
            throw new InvalidOperationException("Chaque jour férié a une date.");
        }

        // Without an end date the holiday covers its start day only, so 01/05 with no end is saved
        // as 01/05 to 01/05.
        return new SavePublicHolidayCommand(Id, Label, start, EndDate ?? StartDate.Value);
    }
}
