namespace QuadaNex.Application.Dto;

/// <summary>A validation error or warning for a declaration subject/point.</summary>
public sealed record DeclarationErrorDto(string Number, string Name, string Message);
