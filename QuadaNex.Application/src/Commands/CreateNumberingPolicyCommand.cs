using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>Creates a numbering policy for one document type.</summary>
public sealed record CreateNumberingPolicyCommand(
    NumberingType DocumentType,
    string Prefix,
    int InitialSequence);
