/*
 * Builds a numbering policy from the command's document type, prefix and initial sequence, saves
 * it through the repository and returns its DTO. The owner is always the current company scope.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Handles <see cref="CreateNumberingPolicyCommand"/>: persists a new numbering policy
/// owned by the current company.
/// </summary>
public sealed class CreateNumberingPolicyCommandHandler(
    INumberingPolicyRepository repository,
    ICompanyScopeProvider companyScope)
    : IHandler<CreateNumberingPolicyCommand, NumberingPolicyDto>
{
    private readonly INumberingPolicyRepository _repository = repository;
    private readonly ICompanyScopeProvider _companyScope = companyScope;

    /// <inheritdoc />
    public async Task<NumberingPolicyDto> HandleAsync(
        CreateNumberingPolicyCommand command, CancellationToken cancellationToken = default)
    {
        // The owning company comes from the scope, not from the command, so a caller cannot name
        // another company here.
        var policy = new NumberingPolicy(
            _companyScope.CurrentCompanyId, command.DocumentType, command.Prefix, command.InitialSequence);
        await _repository.SaveAsync(policy, cancellationToken);
        // The DTO is built from the saved instance, so it carries whatever state the entity holds
        // after saving.
        return NumberingPolicyDto.FromEntity(policy);
    }
}
