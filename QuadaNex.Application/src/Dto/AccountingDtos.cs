using System;
using System.Collections.Generic;
using System.Linq;

namespace QuadaNex.Application.Dto;

/// <summary>One journal line: an account code, a label and a debit
/// or credit amount.</summary>
/// <param name="Account" type="string">The chart-of-accounts code.</param>
/// <param name="Label" type="string">The line label.</param>
/// <param name="Debit" type="decimal">The debited amount.</param>
/// <param name="Credit" type="decimal">The credited amount.</param>
public sealed record AccountingLineDto(string Account, string Label,
    decimal Debit, decimal Credit);

/// <summary>An accounting journal for a payroll period.</summary>
/// <param name="PeriodLabel" type="string">The period's display label.</param>
/// <param name="Date" type="DateTime">The journal posting date.</param>
/// <param name="Lines" type="IReadOnlyList{AccountingLineDto}">The journal
/// lines.</param>
/// <param name="Errors" type="IReadOnlyList{string}">Validation errors.</param>
/// <param name="Payslips" type="int">The number of payslips the journal covers.</param>
public sealed record AccountingJournalDto(string PeriodLabel, DateTime Date,
    IReadOnlyList<AccountingLineDto> Lines, IReadOnlyList<string> Errors, int Payslips)
{
    /// <summary>Total debits.</summary>
    /// <value>The sum of every debit line.</value>
    public decimal TotalDebit => Lines.Sum(l => l.Debit);

    /// <summary>Total credits.</summary>
    /// <value>The sum of every credit line.</value>
    public decimal TotalCredit => Lines.Sum(l => l.Credit);

    /// <summary>Whether debits equal credits (a balanced journal).</summary>
    /// <value>True when total debits equal total credits.</value>
    public bool IsBalanced => TotalDebit == TotalCredit;
}
