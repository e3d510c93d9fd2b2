/*
 * Defines the command that carries an exercice's savings plans and stock option grants, and the
 * handler that stores them as a single record per exercice. The handler first requires the
 * exercice to belong to the current company. It then checks that every non-empty employee id
 * across both lists resolves through one ListByIdsAsync call. After that it either replaces the
 * lists on the existing record or creates a new one, saves it, and answers with a DTO built from
 * the record.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>Replaces the savings beneficiaries of an exercice (one per exercice).</summary>
public sealed record SaveExerciceBeneficiariesCommand(
    Guid ExerciceId,
    IReadOnlyList<SavingsPlan> Plans,
    IReadOnlyList<StockOptionGrant> StockOptions);

/// <summary>Handler of <see cref="SaveExerciceBeneficiariesCommand"/>: upsert the beneficiaries
/// of the exercice, validating its existence (company scope) and the existence of every employee.</summary>
public sealed class SaveExerciceBeneficiariesCommandHandler
    : IHandler<SaveExerciceBeneficiariesCommand, ExerciceBeneficiariesDto>
{
    private readonly IExerciceRepository _exercices;
    private readonly IExerciceBeneficiariesRepository _beneficiaries;
    private readonly IEmployeeRepository _employees;
    private readonly ICompanyScopeProvider _companyScope;

    /// <summary>Initialise le handler.</summary>
    public SaveExerciceBeneficiariesCommandHandler(IExerciceRepository exercices,
        IExerciceBeneficiariesRepository beneficiaries, IEmployeeRepository employees,
        ICompanyScopeProvider companyScope)
    {
        _exercices = exercices;
        _beneficiaries = beneficiaries;
        _employees = employees;
        _companyScope = companyScope;
    }

    /// <inheritdoc />
    public async Task<ExerciceBeneficiariesDto> HandleAsync(SaveExerciceBeneficiariesCommand command,
        CancellationToken cancellationToken = default)
    {
        var exercice = await _exercices.GetByIdAsync(command.ExerciceId, cancellationToken);
        // An exercice owned by another company gets the same message as a missing one, so its
        // existence is not revealed.
        if (exercice is null || exercice.CompanyId != _companyScope.CurrentCompanyId)
            throw new DomainException("The exercice does not exist.");

        // Valide l'existence de chaque employé de la liste (isolation multi-entreprise).
        var ids = command.Plans.Select(p => p.EmployeeId)
            .Concat(command.StockOptions.Select(o => o.EmployeeId))
            .Where(id => id != Guid.Empty)
            .Distinct()
            .ToList();
        // Entries whose EmployeeId is Guid.Empty are left out of the check, and duplicates are
        // collapsed. For example, plans for A and A plus an option for Guid.Empty give ids = [A],
        // so only one lookup is needed.
        var employees = await _employees.ListByIdsAsync(ids, cancellationToken);
        var known = employees.Select(e => e.Id).ToHashSet();
        // With an empty ids list this check cannot fail.
        if (ids.Any(id => !known.Contains(id)))
            throw new DomainException("An employee of the list does not exist.");

        // An existing record is updated in place through Replace. Otherwise a new one is created,
        // which keeps a single record per exercice.
        var current = await _beneficiaries.GetByExerciceAsync(exercice.Id, cancellationToken);
        ExerciceBeneficiaries record;
        if (current is null)
        {
            record = new ExerciceBeneficiaries(_companyScope.CurrentCompanyId, exercice.Id,
                command.Plans, command.StockOptions);
        }
        else
        {
            record = current;
            record.Replace(command.Plans, command.StockOptions);
        }

        await _beneficiaries.SaveAsync(record, cancellationToken);
        // The DTO is built from the record's lists rather than the command's, so it shows whatever
        // Replace or the constructor kept.
        return new ExerciceBeneficiariesDto(exercice.Id, record.Plans, record.StockOptions);
    }
}
