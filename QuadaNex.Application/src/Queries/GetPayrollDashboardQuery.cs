/*
 * Requests payroll dashboard data, optionally narrowed by ExerciceId, which defaults to null.
 */
using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

public sealed record GetPayrollDashboardQuery(Guid? ExerciceId = null) : IQuery<PayrollDashboardDto>;
