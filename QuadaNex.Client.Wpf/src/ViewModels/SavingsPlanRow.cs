using System;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// One row of the savings plan grid: the employee, the plan number, its expected
/// duration, opening date, contribution and the annual salary income.
///
/// A pure mirror of the domain projection (<see cref="SavingsPlan"/>) so the WPF
/// canvas edits it like any other grid.
/// </summary>
public sealed class SavingsPlanRow : ObservableBase
{
    private Guid? _employeeId;
    /// <summary>
    /// Never null: the setter turns a null into an empty string, so ToPlan always passes a string.
    /// </summary>
    private string _planNumber = string.Empty;
    /// <summary>
    /// A new row starts at five years; the domain constructor still receives whatever the user
    /// leaves here.
    /// </summary>
    private int _durationYears = 5;
    private DateTime? _openingDate;
    private decimal _contribution;
    private decimal _annualSalaryIncome;

    /// <summary>
    /// Parameterless so the grid can add a blank row; the employee and opening date start null and
    /// must be filled before ToPlan succeeds.
    /// </summary>
    public SavingsPlanRow() { }

    /// <summary>
    /// Copies every field straight into the backing fields, so no change notification is raised
    /// while the row is built.
    /// </summary>
    public SavingsPlanRow(SavingsPlan plan)
    {
        _employeeId = plan.EmployeeId;
        _planNumber = plan.PlanNumber;
        _durationYears = plan.DurationYears;
        _openingDate = plan.OpeningDate;
        _contribution = plan.Contribution;
        _annualSalaryIncome = plan.AnnualSalaryIncome;
    }

    public Guid? EmployeeId { get => _employeeId; set => Set(ref _employeeId, value); }

    /// <summary>The plan number — entered, printed, kept.</summary>
    public string PlanNumber { get => _planNumber; set => Set(ref _planNumber, value ?? string.Empty); }

    /// <summary>The expected duration, in years.</summary>
    public int DurationYears { get => _durationYears; set => Set(ref _durationYears, value); }

    /// <summary>The opening date of the plan.</summary>
    public DateTime? OpeningDate { get => _openingDate; set => Set(ref _openingDate, value); }

    /// <summary>The contribution amount.</summary>
    public decimal Contribution { get => _contribution; set => Set(ref _contribution, value); }

    /// <summary>The annual salary income.</summary>
    public decimal AnnualSalaryIncome { get => _annualSalaryIncome; set => Set(ref _annualSalaryIncome, value); }

    /// <summary>
    /// Projection → domain record, or a French message naming what is missing
    /// (salarié and date are nullable here, and required there).
    /// </summary>
    public (SavingsPlan? Plan, string? Error) ToPlan()
    {
        // Employee is checked before the date, so a row missing both reports only the employee.
        if (EmployeeId is not { } employeeId)
            return (null, "le salarié est obligatoire.");
        if (OpeningDate is not { } openingDate)
            return (null, "la date d'ouverture est obligatoire.");
        // Amounts and duration pass through unchecked; zero or negative values reach the domain
        // constructor as typed.
        return (new SavingsPlan(employeeId, PlanNumber, DurationYears, openingDate, Contribution,
            AnnualSalaryIncome), null);
    }
}
