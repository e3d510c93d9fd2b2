using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Declarations.Cimr;

/// <summary>
/// Result of generating the CIMR declaration.
/// </summary>
/// <param name="Lines">File lines.</param>
/// <param name="Employees">Employees included in the file.</param>
/// <param name="Errors">Errors preventing the generation.</param>
/// <param name="Warnings">Non-blocking warnings.</param>
public sealed record CimrDeclaration(
    IReadOnlyList<string> Lines,
    int Employees,
    IReadOnlyList<DeclarationErrorDto> Errors,
    IReadOnlyList<DeclarationErrorDto> Warnings);
