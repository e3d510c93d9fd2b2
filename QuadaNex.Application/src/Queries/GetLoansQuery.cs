using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>Reads staff loans, optionally for one employee.</summary>
public sealed record GetLoansQuery(Guid? EmployeeId = null);
