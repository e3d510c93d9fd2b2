/*
 * Defines the command carrying a home loan's terms and the handler that saves it. The employee is
 * loaded first, then an existing loan is updated by Id or a new one is created for the current
 * company and that employee, and the saved loan is returned with the employee's full name.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Insère ou met à jour un crédit logement (dossier).</summary>
public sealed record SaveHomeLoanCommand(
    Guid? Id,
    Guid EmployeeId,
    HomeLoanType Type,
    decimal Principal,
    decimal AnnualRate,
    int Months,
    DateTime FirstDueDate,
    string? Lender,
    string? Note);

public sealed class SaveHomeLoanCommandHandler(
    IHomeLoanRepository homeLoans,
    IEmployeeRepository employees,
    ICompanyScopeProvider companyScope) : IHandler<SaveHomeLoanCommand, HomeLoanDto>
{
    public async Task<HomeLoanDto> HandleAsync(SaveHomeLoanCommand c, CancellationToken cancellationToken = default)
    {
        // Both paths need the employee: its name fills the response and its Id owns a new loan.
        var employee = await employees.GetByIdAsync(c.EmployeeId, cancellationToken)
                       ?? throw new DomainException("The employee does not exist.");

        HomeLoan loan;
        if (c.Id is { } id)
        {
            loan = await homeLoans.GetByIdAsync(id, cancellationToken)
                   ?? throw new DomainException("The home loan does not exist.");
            // On update, EmployeeId is not passed to Update; it is only required to exist and
            // supplies the name shown in the returned DTO.
            loan.Update(c.Type, c.Principal, c.AnnualRate, c.Months, c.FirstDueDate, c.Lender, c.Note);
        }
        else
        {
            loan = new HomeLoan(companyScope.CurrentCompanyId, employee.Id, c.Type, c.Principal, c.AnnualRate,
                c.Months, c.FirstDueDate, c.Lender, c.Note);
        }

        await homeLoans.SaveAsync(loan, cancellationToken);
        return HomeLoanDto.FromEntity(loan, employee.FullName);
    }
}
