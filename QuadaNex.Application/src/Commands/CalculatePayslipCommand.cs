namespace QuadaNex.Application.Commands;

/// <summary>Calculate a payslip. <paramref name="Id"/> is the payslip; <paramref name="Etag"/> is its version, when known.</summary>
public sealed record CalculatePayslipCommand(Guid Id, string? Etag = null);
