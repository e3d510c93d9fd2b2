using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Ports;

/// <summary>Mémoire des opérations de l'entreprise courante.</summary>
public interface IAuditRepository
{
    /// <summary>Ajoute une ligne au journal.</summary>
    Task AddAsync(AuditEntryDto entry, CancellationToken cancellationToken = default);

    /// <summary>Les lignes du journal comprises entre deux jours — au plus <paramref name="take"/>.</summary>
    Task<IReadOnlyList<AuditEntryDto>> ListAsync(DateOnly from, DateOnly to, string? text, int take, CancellationToken cancellationToken = default);
}
