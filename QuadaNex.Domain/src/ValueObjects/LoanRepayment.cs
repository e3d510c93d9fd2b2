/*
 * One dated repayment against a loan; the nullable PayslipId lets it exist without a payslip.
 */
namespace QuadaNex.Domain.ValueObjects;

public sealed record LoanRepayment(
    Guid Id,
    Guid LoanId,
    Guid? PayslipId,
    DateTime Date,
    decimal Amount
);
