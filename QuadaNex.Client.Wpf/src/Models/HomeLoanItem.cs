/*
 * Wraps a home loan DTO for display. Most fields pass straight through, and initials, a type label
 * and the schedule's end are derived.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Models;

public sealed record HomeLoanItem(HomeLoanDto Dto)
{
    public string EmployeeName => Dto.EmployeeName;

    public string Initials => Models.Initials.Of(Dto.EmployeeName);

    public string TypeLabel => Dto.Type == HomeLoanType.Social ? "Logement social" : "Standard";

    public string Lender => Dto.Lender;

    public decimal Principal => Dto.Principal;

    public decimal AnnualRate => Dto.AnnualRate;

    public int Months => Dto.Months;

    public DateTime FirstDueDate => Dto.FirstDueDate;

    /// <summary>
    /// The last instalment falls Months − 1 months after the first: a first due date of 15 Jan with
    /// 12 months ends on 15 Dec, and IsOver turns true from the next day.
    /// </summary>
    public DateTime LastDueDate => Dto.FirstDueDate.AddMonths(Dto.Months - 1);

    public decimal Payment => Dto.Payment;

    public bool IsOver => LastDueDate < DateTime.Today;
}
