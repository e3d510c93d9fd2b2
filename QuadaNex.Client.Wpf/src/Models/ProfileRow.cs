/*
 * Holds one work profile as an editable grid row. From copies a ProfileDto, including its working
 * week, and ToCommand builds a SaveProfileCommand. The scalar setters go through the Set helper of
 * EditableRow, which notifies and marks the row dirty on a real change, while WorkingWeek is a
 * plain property that does neither.
 */
using System.Runtime.CompilerServices;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Ligne de la grille des profils : un <see cref="ProfileDto"/> aplati.
/// </summary>
public sealed class ProfileRow : EditableRow
{
    private string _name = string.Empty;
    private bool _isDefault;
    /// <summary>
    /// These defaults only matter for rows built with new, since From overwrites every one of them.
    /// </summary>
    private decimal _daysPerMonth = 26m;
    private decimal _hoursPerDay = 7.34m;
    private bool _seniorityAuto = true;
    private bool _overtimeAuto = true;
    private RegularizationMode _regularization = RegularizationMode.Cumulative;
    private NetRounding _rounding = NetRounding.Unit;
    private string _payslipModel = string.Empty;

    public string Name
    {
        get => _name;
        set => Set(ref _name, value ?? string.Empty);
    }

    public bool IsDefault
    {
        get => _isDefault;
        set => Set(ref _isDefault, value);
    }

    public decimal DaysPerMonth
    {
        get => _daysPerMonth;
        set => Set(ref _daysPerMonth, value);
    }

    public decimal HoursPerDay
    {
        get => _hoursPerDay;
        set => Set(ref _hoursPerDay, value);
    }

    public bool SeniorityAuto
    {
        get => _seniorityAuto;
        set => Set(ref _seniorityAuto, value);
    }

    public bool OvertimeAuto
    {
        get => _overtimeAuto;
        set => Set(ref _overtimeAuto, value);
    }

    public RegularizationMode Regularization
    {
        get => _regularization;
        set => Set(ref _regularization, value);
    }

    public NetRounding Rounding
    {
        get => _rounding;
        set => Set(ref _rounding, value);
    }

    public string PayslipModel
    {
        get => _payslipModel;
        set => Set(ref _payslipModel, value ?? string.Empty);
    }

    /// <summary>Semaine de travail, en valeurs `DayStatus`.</summary>
    public IReadOnlyList<DayStatus> WorkingWeek { get; set; } = null!;

    /// <summary>
    /// PayslipModel is read with null mapped to an empty string for editing. IsDirty = false comes
    /// last to clear the flag raised by the setters above.
    /// </summary>
    public static ProfileRow From(ProfileDto p) => new()
    {
        Id = p.Id,
        Name = p.Name,
        IsDefault = p.IsDefault,
        DaysPerMonth = p.DaysPerMonth,
        HoursPerDay = p.HoursPerDay,
        SeniorityAuto = p.SeniorityAuto,
        OvertimeAuto = p.OvertimeAuto,
        Regularization = p.Regularization,
        Rounding = p.Rounding,
        PayslipModel = p.PayslipModel ?? string.Empty,
        WorkingWeek = p.WorkingWeek,
        IsDirty = false,
    };

    /// <summary>
    /// A blank payslip model goes back as null, so both null and "" round-trip to null. A non-blank
    /// value is sent untrimmed, spaces included.
    /// </summary>
    public SaveProfileCommand ToCommand() => new(
        Id,
        Name,
        IsDefault,
        DaysPerMonth,
        HoursPerDay,
        WorkingWeek,
        SeniorityAuto,
        OvertimeAuto,
        Regularization,
        Rounding,
        string.IsNullOrWhiteSpace(PayslipModel) ? null : PayslipModel);
}
