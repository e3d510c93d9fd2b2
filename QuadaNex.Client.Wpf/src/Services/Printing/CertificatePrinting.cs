/*
 * Builds print previews for two employee certificates: a work certificate from employee data
 * alone, and a salary certificate that also carries salary figures and the base salary. For the
 * salary certificate, the base salary comes from the latest revision already in effect. Gross and
 * net come from the newest validated or paid payslip, or, when none exists, from a salary
 * simulation on the current contract. The template data is built by Data, and the base salary is
 * then written into its "Attestation" entry.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>Aperçu des certificats-travail (Attestation de travail et Attestation de salaire).</summary>
internal static partial class CertificatePrinting
{
    /// <summary>
    /// Passes null in place of the salary figures that the salary certificate supplies.
    /// </summary>
    public static Task PreviewWorkAsync(IPrintCoordinator prints, EmployeeDto employee)
        => prints.PreviewAsync($"Attestation de travail {employee.FullName}",
            Data(employee, null), "AttestationDeTravail");

    public static async Task PreviewSalaryAsync(IPrintCoordinator prints, EmployeeDto employee,
        IExerciceService exercices, IPayslipService payslips, IEmployeeService employees)
    {
        // Takes the revision with the latest EffectiveFrom on or before today; if every revision
        // is future-dated, falls back to the last in list order; with no revisions it throws.
        QuadaNex.Domain.ValueObjects.SalaryRevision salary = employee.Salaries
                .Where(s => s.EffectiveFrom <= DateTime.Today).OrderBy(s => s.EffectiveFrom).LastOrDefault()
            ?? employee.Salaries.LastOrDefault()
            ?? throw new InvalidOperationException("Le salarié n'a aucun salaire de base.");

        // Real payslip figures win; the simulation runs only when no qualifying payslip is found.
        SalaryFigures? figures = await LastPayslipAsync(employee, exercices, payslips)
            ?? await SimulatedAsync(employee, salary.BaseSalary, employees);

        Dictionary<string, object?> data = Data(employee, figures);
        ((Dictionary<string, object?>)data["Attestation"])["SalaireBase"] = salary.BaseSalary;
        await prints.PreviewAsync($"Attestation de salaire {employee.FullName}", data, "AttestationDeSalaire");
    }

    /// <summary>Dernier bulletin validé/payé du salarié, sur la période la plus récente.</summary>
    private static async Task<SalaryFigures?> LastPayslipAsync(EmployeeDto employee, IExerciceService exercices,
        IPayslipService payslips)
    {
        IReadOnlyList<PeriodDto> periods = await exercices.GetPeriodsAsync();
        // Walks periods newest first, with one payslip query per period, and stops at the first
        // match.
        foreach (PeriodDto period in periods.OrderByDescending(p => p.Year).ThenByDescending(p => p.Month))
        {
            // A payslip qualifies only if it is validated or paid and has both gross and net
            // amounts.
            PayslipSummaryDto? payslip = (await payslips.GetPayslipsAsync(period.Id))
                .FirstOrDefault(p => p.EmployeeId == employee.Id
                    && p.Status is PayslipStatus.Validated or PayslipStatus.Paid
                    && p is { GrossSalary: not null, NetSalary: not null });
            if (payslip is not null)
                return new SalaryFigures(payslip.GrossSalary!.Value, payslip.NetSalary!.Value, period.Label, IsEstimate: false);
        }
        return null;
    }

    /// <summary>Aucun bulletin : simulation du salaire brut/net à partir du salaire de base et du contrat.</summary>
    private static async Task<SalaryFigures> SimulatedAsync(EmployeeDto employee, decimal baseSalary, IEmployeeService employees)
    {
        // Same "latest started" rule as for salaries; Last() throws if the employee has no
        // contract.
        var contract = employee.Contracts.Where(c => c.StartDate <= DateTime.Today)
                           .OrderBy(c => c.StartDate).LastOrDefault()
                       ?? employee.Contracts.Last();
        var family = employee.Families.Where(f => f.EffectiveFrom <= DateTime.Today)
            .OrderBy(f => f.EffectiveFrom).LastOrDefault();

        // Simulates gross to net from the base salary with no extra earnings or funds; an empty
        // profile Guid is sent as null.
        QuadaNex.Application.Dto.SalarySimulationDto simulation = await employees.SimulateSalaryAsync(new QuadaNex.Application.Queries.SimulateSalaryQuery(
            Date: DateTime.Today,
            Amount: baseSalary,
            AmountIsNet: false,
            Contract: contract.Type,
            Frequency: contract.Frequency,
            Regime: contract.Regime ?? string.Empty,
            ProfileId: contract.ProfileId == Guid.Empty ? null : contract.ProfileId,
            Dependants: family?.Dependants ?? 0,
            HireDate: employee.HireDate,
            Earnings: [],
            FundIds: [],
            HourlyPay: contract.HourlyPay));
        // An empty period label and IsEstimate mark the figures as simulated.
        return new SalaryFigures(simulation.Result.GrossSalary, simulation.Result.NetSalary,
            PeriodLabel: string.Empty, IsEstimate: true);
    }

    internal sealed record SalaryFigures(decimal Gross, decimal Net, string PeriodLabel, bool IsEstimate);
}
