using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Works out which of an employee's loans still need an instalment for a pay period, and how much.
/// </summary>
internal static class LoanSupport
{
    /// <summary>Every loan of <paramref name="employeeId"/> that still has an instalment due for the period.</summary>
    public static async Task<IReadOnlyList<(Loan Loan, decimal Due)>> DueAsync(
        ILoanRepository loans, Guid employeeId, DateTime periodEnd, Guid? payslipId, CancellationToken cancellationToken)
    {
        var list = await loans.ListAsync(employeeId, cancellationToken);
        return await DueAsync(loans, list, periodEnd, payslipId, cancellationToken);
    }

    /// <summary>The same, for a loan list the caller has already loaded.</summary>
    public static async Task<IReadOnlyList<(Loan Loan, decimal Due)>> DueAsync(
        ILoanRepository loans, IReadOnlyList<Loan> list, DateTime periodEnd, Guid? payslipId, CancellationToken cancellationToken)
    {
        if (list.Count == 0) return [];                                  // the common case — most employees owe nothing

        // Repayments are fetched for all loans in one call; payslipId is passed through so the
        // repository can treat that payslip's own repayments separately.
        var repaid = await loans.RepaidAsync(list.Select(l => l.Id), payslipId, cancellationToken);

        var result = new List<(Loan Loan, decimal Due)>();
        foreach (var l in list)
        {
            // GetValueOrDefault gives 0 for a loan with nothing repaid yet, so InstalmentFor sees
            // an untouched loan as fully outstanding.
            var due = l.InstalmentFor(periodEnd, repaid.GetValueOrDefault(l.Id));
            // Loans with nothing due this period are left out, so an empty result means no
            // deductions.
            if (due > 0) result.Add((l, due));
        }
        return result;
    }
}
