using System.Collections.Generic;
using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Declarations.Damancom;

/// <summary>
/// Représentation intermédiaire (BDS) du fichier DAMANCOM.
/// </summary>
public sealed record DamancomBds(
    IReadOnlyList<string> Lines,
    int Present,
    int Entrants,
    IReadOnlyList<DeclarationErrorDto> Errors,
    IReadOnlyList<DeclarationErrorDto> Warnings
);
