using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>Reprise des soldes de congés d'ouverture de l'ancien logiciel.</summary>
public sealed record ImportLegacyLeaveOpeningsCommand(IReadOnlyList<LegacyLeaveOpeningRow> Rows);

/// <summary>Handler de <see cref="ImportLegacyLeaveOpeningsCommand"/> : le solde d'ouverture de chaque salarié, par matricule.</summary>
public sealed class ImportLegacyLeaveOpeningsCommandHandler(IEmployeeRepository employees)
    : IHandler<ImportLegacyLeaveOpeningsCommand, ImportLegacyLeaveOpeningsResultDto>
{
    public async Task<ImportLegacyLeaveOpeningsResultDto> HandleAsync(ImportLegacyLeaveOpeningsCommand command, CancellationToken cancellationToken = default)
    {
        // Employee numbers are matched ignoring case. ToDictionary throws if two employees share a
        // number that differs only by case, which stops the whole import before any row is
        // applied.
        var staff = (await employees.ListAsync(false, null, cancellationToken))
            .ToDictionary(e => e.Number, StringComparer.OrdinalIgnoreCase);
        var applied = 0;
        var failures = new List<string>();
        foreach (var row in command.Rows)
        {
            if (!staff.TryGetValue(row.EmployeeNumber.Trim(), out var employee))
            {
                failures.Add($"{row.EmployeeNumber} : salarié introuvable.");
                continue;
            }
            // Each row is saved on its own, so a failing row leaves the rows already saved in
            // place. Only a DomainException becomes a reported failure; any other exception stops
            // the import.
            try
            {
                employee.ChangeLeaveOpening(new LeaveOpening(row.From, row.Days));
                await employees.SaveAsync(employee, cancellationToken);
                applied++;
            }
            catch (DomainException ex)
            {
                failures.Add($"{row.EmployeeNumber} : {ex.Message}");
            }
        }
        return new ImportLegacyLeaveOpeningsResultDto(applied, failures);
    }
}
