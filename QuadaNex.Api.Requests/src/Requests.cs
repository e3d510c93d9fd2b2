/*
 * Immutable request records for saving payslip inputs and changing payslip or period status; three
 * of the four carry an optional Etag.
 */
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Api.Requests;

public sealed record SavePayslipRequest(PayslipInputs Inputs, string? Etag);
public sealed record ChangePayslipStatusRequest(PayslipAction Action, string? Etag);
public sealed record ChangePeriodStatusRequest(PeriodAction Action);
public sealed record EtagRequest(string? Etag);
