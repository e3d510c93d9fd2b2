using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>Le journal d'audit.</summary>
public interface IAuditService
{
    /// <summary>Les entrées d'un intervalle.</summary>
    /// <param name="from">Le premier jour, inclus.</param>
    /// <param name="to">Le dernier jour, inclus.</param>
    /// <param name="text">Un filtre de recherche libre, ou null.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les entrées.</returns>
    Task<IReadOnlyList<AuditEntryDto>> GetAsync(
        DateOnly from, DateOnly to, string? text = null, CancellationToken cancellationToken = default);
}
