/*
 * Creates or updates a set of legal parameters and saves it only if its validity interval overlaps
 * no other set. All sets are loaded once. That list is used to find the set being updated, to
 * reject a duplicate code when creating, and to check the overlap.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>
/// L'intervalle de validité de l'ensemble est modifiable (ouvrir un nouveau
/// plan, prolonger une loi sans <c>ValidTo</c>).
/// </summary>
public sealed class SaveLegalParametersCommandHandler(ILegalParametersRepository repository)
    : IHandler<SaveLegalParametersCommand, LegalParametersDto>
{
    public async Task<LegalParametersDto> HandleAsync(SaveLegalParametersCommand command, CancellationToken cancellationToken = default)
    {
        // This single list serves all three checks, so no per-id query is made.
        var all = await repository.ListAsync(cancellationToken);

        LegalParameters parameters;
        if (command.Id is { } id)
        {
            parameters = all.FirstOrDefault(p => p.Id == id)
                ?? throw new DomainException("The legal parameters do not exist.");

            // Validity changes on every update. Label, source and figures are revised only when
            // Content is given, so a null Content keeps them as they are.
            parameters.ChangeValidity(command.ValidFrom, command.ValidTo);
            if (command.Content is not null)
            {
                parameters.Revise(command.Label, command.Source, command.Content);
            }
        }
        else
        {
            // Codes are compared trimmed and case-insensitively, so " abc" clashes with an
            // existing "ABC".
            if (all.Any(p => string.Equals(p.Code, command.Code?.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                throw new DomainException($"The code {command.Code?.Trim()} is already used by another set.");
            }

            var content = command.Content
                ?? throw new DomainException("The figures of a new set are required.");

            parameters = new LegalParameters(
                command.Code,
                command.Label,
                command.ValidFrom,
                command.ValidTo,
                command.Source,
                content);
        }

        // Un seul ensemble de figures à une date : deux ensembles valides à la
        // même date rendraient le choix de l'ensemble ambigu.
        if (all.Any(p => p.Id != parameters.Id && p.Overlaps(parameters.ValidFrom, parameters.ValidTo)))
        {
            // The set is excluded by Id so that it does not clash with its own stored copy. On
            // update, the overlap test uses the interval already changed by ChangeValidity.
            throw new DomainException("The validity of this set overlaps another one: end the other set the day before it starts.");
        }

        await repository.SaveAsync(parameters, cancellationToken);

        return LegalParametersDto.FromEntity(parameters);
    }
}
