/*
 * Immutable snapshot of marital status and child and dependant counts from an effective date.
 */
namespace QuadaNex.Domain.ValueObjects;

using QuadaNex.Domain.Enums;

public sealed record FamilySituation(
    Guid Id,
    DateTime EffectiveFrom,
    MaritalStatus MaritalStatus,
    int Children,
    int Dependants
);
