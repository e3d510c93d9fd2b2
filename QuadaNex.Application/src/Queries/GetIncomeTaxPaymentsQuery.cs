using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Queries;

/// <summary>Reads the income-tax (ITS/ISR/IR) payment grid for an exercice: every period, with the tax withheld from the
/// completed processings for that month and the recorded payment (blank slots included, so a payment can be entered there).</summary>
public sealed record GetIncomeTaxPaymentsQuery(Guid ExerciceId);

/// <summary>Handles <see cref="GetIncomeTaxPaymentsQuery"/>.</summary>
public sealed class GetIncomeTaxPaymentsQueryHandler : IHandler<GetIncomeTaxPaymentsQuery, IReadOnlyList<IncomeTaxPaymentDto>>
{
    private readonly IExerciceRepository _exercices;
    private readonly IPeriodRepository _periods;
    private readonly IPayslipRepository _payslips;
    private readonly IIncomeTaxPaymentRepository _payments;
    private readonly ICompanyScopeProvider _companyScope;

    /// <summary>Initialises the handler.</summary>
    public GetIncomeTaxPaymentsQueryHandler(IExerciceRepository exercices, IPeriodRepository periods, IPayslipRepository payslips,
        IIncomeTaxPaymentRepository payments, ICompanyScopeProvider companyScope)
    {
        _exercices = exercices;
        _periods = periods;
        _payslips = payslips;
        _payments = payments;
        _companyScope = companyScope;
    }

    public async Task<IReadOnlyList<IncomeTaxPaymentDto>> HandleAsync(GetIncomeTaxPaymentsQuery query, CancellationToken cancellationToken = default)
    {
        var exercice = await _exercices.GetByIdAsync(query.ExerciceId, cancellationToken);
        // A missing exercice and one belonging to another company raise the same message, so the
        // caller cannot tell whether another company's exercice exists.
        if (exercice is null || exercice.CompanyId != _companyScope.CurrentCompanyId)
        {
            throw new DomainException("The exercice does not exist.");
        }

        // Keyed by month alone, so ToDictionary throws if the exercice has two recorded payments
        // for the same month. Two periods sharing a month number would also show the same payment.
        var saved = (await _payments.ListByExerciceAsync(exercice.Id, cancellationToken)).ToDictionary(p => p.Month);
        var rows = new List<IncomeTaxPaymentDto>();
        var periods = await _periods.ListByExerciceAsync(exercice.Id, cancellationToken);
        foreach (var period in periods.OrderBy(p => p.Sequence))
        {
            // Only Validated or Paid payslips that carry a result are counted, so drafts add
            // nothing. A period with none of these yields 0.
            var computed = (await _payslips.ListByPeriodAsync(period.Id, null, cancellationToken))
                .Where(p => p.Status is PayslipStatus.Validated or PayslipStatus.Paid && p.Result is not null)
                .Sum(p => p.Result!.IncomeTax);
            // A month with no recorded payment still gets a row, with a null id, zero amounts and
            // no payment method, so the grid always has one slot per period.
            rows.Add(saved.TryGetValue(period.Month, out var p)
                ? new IncomeTaxPaymentDto(p.Id, exercice.Id, period.Month, period.Year, computed, p.PaymentDate,
                    p.Principal, p.Penalty, p.Surcharge, p.Method, p.ReceiptNumber)
                : new IncomeTaxPaymentDto(null, exercice.Id, period.Month, period.Year, computed, null, 0m, 0m, 0m, null, null));
        }

        return rows;
    }
}
