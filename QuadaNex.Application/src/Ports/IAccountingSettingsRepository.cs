/*
 * Reads the accounting settings as one object with GetAsync and writes them back whole with
 * SaveAsync; GetAsync's result type is not nullable.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IAccountingSettingsRepository
{
    /// <summary>Les paramètres comptables de l'entreprise courante.</summary>
    Task<AccountingSettings> GetAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(AccountingSettings settings, CancellationToken cancellationToken = default);
}
