/*
 * Creates or edits an earning, enforces a unique code, then persists the earning and returns it as
 * a DTO. With an Id, the stored earning is loaded and updated in place. Without one, a new earning
 * is built for the current company.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

public sealed record SaveEarningCommand(
    Guid? Id,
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
    string AccountingAccount,
    string EdiCode,
    bool IsActive);

/// <summary>Creation and editing of earnings.</summary>
public sealed class SaveEarningCommandHandler(IEarningRepository repository, ICompanyScopeProvider companyScope) : IHandler<SaveEarningCommand, EarningDto>
{
    public async Task<EarningDto> HandleAsync(SaveEarningCommand c, CancellationToken cancellationToken = default)
    {
        Domain.Entities.Earning earning;
        // An Id that matches no stored earning throws instead of falling back to creating one.
        if (c.Id is { } id)
        {
            var existing = await repository.GetByIdAsync(id, cancellationToken) ?? throw new DomainException("The earning does not exist.");
            existing.Update(c.Code, c.Label, c.Kind, c.PercentOfBase, c.DefaultAmount, c.Prorata, c.IncomeTax, c.IncomeTaxExemptCap, c.Cnss, c.CnssExemptCap, c.InSeniorityBase, c.AccountingAccount, c.EdiCode, c.IsActive);
            earning = existing;
        }
        else
        {
            earning = new Domain.Entities.Earning(companyScope.CurrentCompanyId, c.Code, c.Label, c.Kind, c.PercentOfBase, c.DefaultAmount, c.Prorata, c.IncomeTax, c.IncomeTaxExemptCap, c.Cnss, c.CnssExemptCap, c.InSeniorityBase, c.AccountingAccount, c.EdiCode, c.IsActive);
        }

        // The check runs after the update, so it tests the new code. The earning's own Id is
        // skipped: re-saving earning A with its code unchanged passes, while a new earning reusing
        // A's code throws.
        var all = await repository.ListAsync(false, cancellationToken);
        if (all.Any(e => e.Id != earning.Id && e.Code == earning.Code))
        {
            throw new DomainException($"The code {earning.Code} is already used by another earning.");
        }

        // Nothing is saved when the code check throws.
        await repository.SaveAsync(earning, cancellationToken);
        return EarningDto.FromEntity(earning);
    }
}
