namespace QuadaNex.Application.Dto;

/// <summary>BDS declaration generation result with the XML content.</summary>
public sealed record DamancomBdsDto(
    string? Content,
    string FileName,
    string Period,
    IReadOnlyList<DeclarationErrorDto> Errors,
    IReadOnlyList<DeclarationErrorDto> Warnings,
    int Present,
    int Entrants,
    decimal RealSalary,
    decimal CeilingedSalary);
