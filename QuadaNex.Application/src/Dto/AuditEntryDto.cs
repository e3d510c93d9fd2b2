using System;

namespace QuadaNex.Application.Dto;

/// <summary>A read model for one audit-log entry.</summary>
/// <param name="Id" type="Guid">The entry identifier.</param>
/// <param name="OccurredAt" type="DateTime">When the operation occurred.</param>
/// <param name="UserName" type="string">The acting user.</param>
/// <param name="Operation" type="string">The operation type.</param>
/// <param name="Action" type="string">The action performed.</param>
/// <param name="EntityId" type="Guid?">The affected entity, if any.</param>
/// <param name="Reference" type="string?">An optional free-text reference.</param>
public sealed record AuditEntryDto(Guid Id, DateTime OccurredAt, string UserName,
    string Operation, string Action, Guid? EntityId, string? Reference);
