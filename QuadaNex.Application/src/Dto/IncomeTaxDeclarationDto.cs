/*
 * Immutable result holding XML text, a file name, errors, four headcounts, and gross and tax
 * totals.
 */
namespace QuadaNex.Application.Dto;

public sealed record IncomeTaxDeclarationDto(
    string Xml,
    string FileName,
    IReadOnlyList<DeclarationErrorDto> Errors,
    int Permanent,
    int Interns,
    int Occasional,
    int Exempt,
    decimal GrossTotal,
    decimal IncomeTaxTotal);
