/*
 * Presents a loan DTO in lists, passing amounts through and deriving initials, a type label and a
 * status.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services;

namespace QuadaNex.Client.Wpf.Models;

public sealed record LoanItem(LoanDto Dto)
{
    public string EmployeeName => Dto.EmployeeName;

    public string Initials => Models.Initials.Of(Dto.EmployeeName);

    public string TypeLabel => Texts.Label(Dto.Type);

    public DateTime Date => Dto.Date;

    public decimal Amount => Dto.Amount;

    public decimal Monthly => Dto.Monthly;

    public decimal Repaid => Dto.Repaid;

    public decimal Remaining => Dto.Remaining;

    /// <summary>
    /// A zero or negative remainder counts as settled. Otherwise the status depends on whether the
    /// repayment is automatic ("En cours") or manual ("Retenue manuelle").
    /// </summary>
    public bool IsSettled => Dto.Remaining <= 0m;

    public string StatusLabel => IsSettled ? "Soldé" : Dto.IsAutomatic ? "En cours" : "Retenue manuelle";
}
