using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Command to validate a version of the legal parameters.</summary>
public sealed record ValidateLegalParametersCommand(Guid Id);

/// <summary>Validates a version of the legal parameters.</summary>
/// <remarks>The validation is recorded on the entity and persisted.</remarks>
public sealed class ValidateLegalParametersCommandHandler
    : IHandler<ValidateLegalParametersCommand, LegalParametersDto>
{
    private readonly ILegalParametersRepository _repository;

    /// <summary>Initializes a new instance of the <see cref="ValidateLegalParametersCommandHandler"/> class.</summary>
    public ValidateLegalParametersCommandHandler(ILegalParametersRepository repository) =>
        _repository = repository;

    /// <inheritdoc />
    public async Task<LegalParametersDto> HandleAsync(
        ValidateLegalParametersCommand command,
        CancellationToken cancellationToken = default)
    {
        // An unknown id raises a DomainException before anything is changed or saved.
        var loaded = await _repository.GetByIdAsync(command.Id, cancellationToken);
        var parameters = loaded ?? throw new DomainException("The legal parameters do not exist.");

        // The validation is recorded on the entity first, so the save and the returned DTO both
        // carry the validated state.
        parameters.MarkValidated();
        await _repository.SaveAsync(parameters, cancellationToken);

        return LegalParametersDto.FromEntity(parameters);
    }
}
