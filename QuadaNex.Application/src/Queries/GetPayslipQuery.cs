/*
 * Loads one payslip by id and combines it with its employee and period into a detail DTO. The
 * employee and period are looked up only after the payslip is found. If either one is missing, a
 * DomainException is thrown, because the DTO needs all three.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Queries;

public sealed record GetPayslipQuery(Guid Id) : IQuery<PayslipDto>;

/// <summary>Returns the detail of a payslip (with its computation result), or <c>null</c> if it does not exist.</summary>
public sealed class GetPayslipQueryHandler(IPayslipRepository payslips, IEmployeeRepository employees, IPeriodRepository periods)
    : IHandler<GetPayslipQuery, PayslipDto?>
{
    public async Task<PayslipDto?> HandleAsync(GetPayslipQuery query, CancellationToken cancellationToken = default)
    {
        var payslip = await payslips.GetByIdAsync(query.Id, cancellationToken);
        if (payslip is null) return null;

        // Both lookups use ids stored on the payslip itself, so they cannot run before it is
        // loaded.
        var employee = await employees.GetByIdAsync(payslip.EmployeeId, cancellationToken)
            ?? throw new DomainException("The employee of the payslip does not exist.");
        var period = await periods.GetByIdAsync(payslip.PeriodId, cancellationToken)
            ?? throw new DomainException("The period of the payslip does not exist.");
        return PayslipDto.FromEntity(payslip, employee, period);
    }
}
