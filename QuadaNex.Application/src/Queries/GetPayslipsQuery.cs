/*
 * Requests the payslip summaries of one period, optionally filtered by fortnight and tag.
 */
using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

public sealed record GetPayslipsQuery(Guid PeriodId, int? Fortnight = null, string? Tag = null) : IQuery<IReadOnlyList<PayslipSummaryDto>>;
