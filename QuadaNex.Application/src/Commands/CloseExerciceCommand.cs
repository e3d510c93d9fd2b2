using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Commands;

/// <summary>Closes an accounting exercice.</summary>
public sealed record CloseExerciceCommand(Guid Id);
