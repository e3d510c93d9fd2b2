using QuadaNex.Application.Alerts;
using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Requête de la boîte à actions RH du tableau de bord : les alertes
/// calculées par <see cref="EmployeeAlertsSupport"/>.
/// </summary>
public sealed record GetEmployeeAlertsQuery(DateTime? Today = null);
