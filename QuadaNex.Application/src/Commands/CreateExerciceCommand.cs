using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Opens a new fiscal exercice by its label and date range; the months are derived
/// from that range. Optionally closes the current one when the new exercice starts
/// after it (<see cref="CloseCurrent"/>).
/// </summary>
public sealed record CreateExerciceCommand(string Label, DateTime StartDate, DateTime EndDate, bool CloseCurrent = false);
