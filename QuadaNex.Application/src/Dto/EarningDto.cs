using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

/// <summary>Texte de gain (ou retenue) de la bibliothèque.</summary>
public sealed record EarningDto(
    Guid Id,
    string Code,
    string Label,
    EarningKind Kind,
    decimal? PercentOfBase,
    decimal DefaultAmount,
    bool Prorata,
    TaxRegime IncomeTax,
    decimal IncomeTaxExemptCap,
    TaxRegime Cnss,
    decimal CnssExemptCap,
    bool InSeniorityBase,
    string? AccountingAccount,
    string? EdiCode,
    bool IsActive)
{
    /// <summary>Construit le DTO d'une entité — la conversion vit ici, pas dans l'entité.</summary>
    public static EarningDto FromEntity(Earning e) =>
        new(e.Id, e.Code, e.Label, e.Kind, e.PercentOfBase, e.DefaultAmount, e.Prorata,
            e.IncomeTax, e.IncomeTaxExemptCap, e.Cnss, e.CnssExemptCap, e.InSeniorityBase,
            e.AccountingAccount, e.EdiCode, e.IsActive);
}
