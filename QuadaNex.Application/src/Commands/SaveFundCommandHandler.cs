/*
 * Creates or updates a fund from a SaveFundCommand. With an Id, the stored fund is loaded and
 * updated in place; without one, a new fund is built for the current company. Before saving, the
 * code must be unique among active funds, and the saved fund is returned as a DTO.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Insère ou met à jour un régime social (AssuranceSociale).</summary>
public sealed class SaveFundCommandHandler(IFundRepository repository, ICompanyScopeProvider companyScope)
    : IHandler<SaveFundCommand, FundDto>
{
    public async Task<FundDto> HandleAsync(SaveFundCommand c, CancellationToken cancellationToken = default)
    {
        Fund fund;
        // A present Id means update, and an unknown Id throws instead of creating a fund, since
        // the constructor below takes no Id.
        if (c.Id is { } id)
        {
            fund = await repository.GetByIdAsync(id, cancellationToken)
                   ?? throw new DomainException("The fund does not exist.");
            fund.Update(c.Code, c.Label, c.EmployeeRate, c.EmployeeAmount, c.EmployerRate, c.EmployerAmount,
                c.DeductibleFromTax, c.DeductibleCapPercent, c.DeductedFromNet, c.IsRetirement,
                c.EmployeeAccount, c.EmployerAccount, c.ExpenseAccount, c.IsActive);
        }
        else
        {
            fund = new Fund(companyScope.CurrentCompanyId, c.Code, c.Label, c.EmployeeRate, c.EmployeeAmount,
                c.EmployerRate, c.EmployerAmount, c.DeductibleFromTax, c.DeductibleCapPercent, c.DeductedFromNet,
                c.IsRetirement, c.EmployeeAccount, c.EmployerAccount, c.ExpenseAccount, c.IsActive);
        }

        // This runs after the entity holds the incoming values, so the new code is the one
        // checked; only active funds are listed, so an inactive fund with the same code does not
        // block the save.
        var fundsOfTheCompany = await repository.ListAsync(activeOnly: true, cancellationToken);
        // The Id test stops an updated fund from clashing with its own stored row when its code is
        // unchanged.
        if (fundsOfTheCompany.Any(f => f.Id != fund.Id && f.Code == fund.Code))
            throw new DomainException($"The code {fund.Code} is already used by another fund.");

        await repository.SaveAsync(fund, cancellationToken);
        return FundDto.FromEntity(fund);
    }
}
