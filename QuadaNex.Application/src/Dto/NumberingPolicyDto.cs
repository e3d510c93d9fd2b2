/*
 * Holds one numbering rule of a company as an immutable record, built from the domain entity by
 * copying its five values.
 */
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

/// <summary>One document-numbering rule of a company.</summary>
public sealed record NumberingPolicyDto(
    Guid Id,
    Guid CompanyId,
    NumberingType DocumentType,
    string Prefix,
    int NextSequence)
{
    /// <summary>
    /// Copies each field one to one, so the record holds the entity's values at call time; a null
    /// policy throws NullReferenceException.
    /// </summary>
    public static NumberingPolicyDto FromEntity(NumberingPolicy policy) => new(
        policy.Id,
        policy.CompanyId,
        policy.DocumentType,
        policy.Prefix,
        policy.NextSequence);
}
