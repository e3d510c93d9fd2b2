/*
 * Creates a new employee or updates an existing one from a single command, then returns the stored
 * result as a DTO. For an existing id it loads the entity, rejects a stale etag or a changed
 * number, and updates the hire date. For a new id it reserves a number or uses the typed one,
 * checks that the number is free, and builds the entity. Both paths then apply identity and
 * payment data and any optional sections that were supplied. Contracts are checked against the
 * known payroll profiles before contracts, salaries and families are replaced, and the save
 * happens only once at least one contract and one salary remain.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Creates or updates an employee: identity, contracts, salaries and families in one go.</summary>
public sealed class SaveEmployeeCommandHandler : IHandler<SaveEmployeeCommand, EmployeeDto>
{
    private readonly IEmployeeRepository _employees;
    private readonly IProfileRepository _profiles;
    private readonly INumberingPolicyRepository _policies;
    private readonly ICompanyScopeProvider _companyScope;

    public SaveEmployeeCommandHandler(IEmployeeRepository employees, IProfileRepository profiles,
        INumberingPolicyRepository policies, ICompanyScopeProvider companyScope)
    {
        _employees = employees;
        _profiles = profiles;
        _policies = policies;
        _companyScope = companyScope;
    }

    public async Task<EmployeeDto> HandleAsync(SaveEmployeeCommand c, CancellationToken cancellationToken = default)
    {
        Employee employee;
        if (c.Id is { } existingId)
        {
            employee = await _employees.GetByIdAsync(existingId, cancellationToken)
                       ?? throw new DomainException("The employee does not exist.");
            // The concurrency check runs only when the command carries an etag, so a null Etag
            // overwrites without comparing.
            if (c.Etag is not null && c.Etag != employee.Etag)
                throw new DomainException("This employee was modified in the meantime by another user: reload it and start again.");
            // A blank number means "keep the stored one". The comparison is done after trimming,
            // so " 12 " matches a stored "12".
            if (!string.IsNullOrWhiteSpace(c.Number) && c.Number.Trim() != employee.Number)
                throw new DomainException("The employee number cannot be changed.");
            employee.ChangeHireDate(c.HireDate);
        }
        else
        {
            var number = string.IsNullOrWhiteSpace(c.Number)
                ? await NumberingSupport.ReserveAsync(_policies, _companyScope, NumberingType.Employee, "MAT", cancellationToken)
                : c.Number.Trim();
            // Uniqueness is checked for both reserved and typed numbers before the entity exists.
            if (await _employees.NumberExistsAsync(number, null, cancellationToken))
                throw new DomainException($"The number {number} is already used by another employee.");
            employee = new Employee(_companyScope.CurrentCompanyId, number, c.FirstName, c.LastName, c.HireDate);
        }

        employee.UpdateIdentity(
            c.FirstName, c.LastName, c.BirthDate, c.Sex, c.Nationality, c.NationalId, c.CnssNumber, c.PprNumber,
            c.TaxId, c.ResidencePermit, c.Address, c.Phone, c.Email, c.Department, c.JobTitle,
            c.BankAccount, c.Situation);
        // This runs after UpdateIdentity, so the default reads the employee's BankAccount after
        // the identity update. With no method supplied, a null account gives Cash and any account
        // gives Transfer.
        employee.ChangePaymentMethod(
            c.PaymentMethod ?? (employee.BankAccount is null ? PaymentMethod.Cash : PaymentMethod.Transfer));

        // For these optional sections, null leaves the current data untouched, while a non-null
        // value, even an empty list, replaces it.
        if (c.OtherIdentifiers is not null)
            employee.ReplaceOtherIdentifiers(c.OtherIdentifiers);
        if (c.Tags is not null)
            employee.ReplaceTags(c.Tags);
        if (c.Cimr is not null)
            employee.ChangeCimr(c.Cimr.Affiliation);
        if (c.LeaveOpening is not null)
            employee.ChangeLeaveOpening(c.LeaveOpening.Opening);

        // Every ProfileId is validated before any contract is replaced. An unknown profile throws
        // here, before SaveAsync, so nothing is persisted.
        var profiles = await _profiles.ListAsync(cancellationToken);
        var known = profiles.Select(p => p.Id).ToHashSet();
        if (c.Contracts.Any(x => !known.Contains(x.ProfileId)))
            throw new DomainException("A contract refers to a payroll profile that does not exist.");
        employee.ReplaceContracts(c.Contracts);
        employee.ReplaceSalaries(c.Salaries);
        employee.ReplaceFamilies(c.Families);

        // This is checked on the entity after the replacements, so an empty Contracts or Salaries
        // list in the command fails here.
        if (employee.Contracts.Count == 0 || employee.Salaries.Count == 0)
            throw new DomainException("An employee needs at least one contract and one salary.");

        await _employees.SaveAsync(employee, cancellationToken);
        // The employee is reloaded so the DTO reflects what the repository stored. If the reload
        // returns null, the in-memory entity is used instead.
        var saved = await _employees.GetByIdAsync(employee.Id, cancellationToken) ?? employee;
        return EmployeeDto.FromEntity(saved);
    }
}
