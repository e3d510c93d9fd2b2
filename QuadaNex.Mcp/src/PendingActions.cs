using System.Collections.Concurrent;
using System.Security.Cryptography;
using ModelContextProtocol;

namespace QuadaNex.Mcp;

/// <summary>Actions de modification prévisualisées, en attente de confirmation par jeton.</summary>
public sealed class PendingActions(TimeProvider? clock = null)
{
    private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(5);
    private readonly TimeProvider _clock = clock ?? TimeProvider.System;
    private readonly ConcurrentDictionary<string, Entry> _entries = new();

    /// <summary>
    /// Mémorise une action en attente et retourne le jeton permettant de la confirmer.
    /// Les entrées expirées sont purgées à chaque ajout.
    /// </summary>
    public string Add(string tool, Func<CancellationToken, Task<string>> apply)
    {
        // The same instant serves for the purge and the new deadline. An entry whose deadline
        // equals now counts as expired, both here and in ConfirmAsync.
        var now = _clock.GetUtcNow();
        // The keys are copied into a list before any removal, and a purge happens only when
        // something is added.
        foreach (var expired in _entries.Where(e => e.Value.Expires <= now).Select(e => e.Key).ToList())
            _entries.TryRemove(expired, out _);

        // Eight random bytes give 16 lowercase hex characters, for example "3fa9c01b7e22d845".
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        _entries[token] = new Entry(tool, now + Lifetime, apply);
        return token;
    }

    /// <summary>
    /// Retire le jeton — à usage unique : un second appel avec le même jeton échoue. Le jeton est
    /// retiré même s'il a expiré, pour ne pas s'accumuler ; il n'est exécuté que s'il n'a pas expiré.
    /// </summary>
    public Task<string> ConfirmAsync(string tool, string token, CancellationToken cancellationToken)
    {
        // The removal comes first so that only one caller can take an entry, even under concurrent
        // calls. An expired entry is therefore still removed. Trimming lets surrounding whitespace
        // in the token pass.
        if (!_entries.TryRemove(token.Trim(), out var entry) || entry.Expires <= _clock.GetUtcNow())
            throw new McpException("Jeton de confirmation inconnu, déjà utilisé ou expiré (5 minutes) : rappelez l'outil sans jeton pour obtenir un nouvel aperçu.");

        // The token is already consumed at this point, so a wrong tool name also uses it up.
        if (!entry.Tool.Equals(tool, StringComparison.Ordinal))
            throw new McpException($"Ce jeton a été délivré par l'outil « {entry.Tool} », pas par « {tool} ».");

        // The caller awaits the action itself, and any failure from it propagates.
        return entry.Apply(cancellationToken);
    }

    /// <summary>Aperçu d'une action de modification, en attente de confirmation.</summary>
    /// <param name="Tool">Outil ayant produit le jeton : un jeton n'est valable que pour cet outil.</param>
    /// <param name="Expires">Moment où le jeton cesse d'être utilisable.</param>
    /// <param name="Apply">Exécution effective de l'action, à la confirmation.</param>
    private sealed record Entry(
        string Tool,
        DateTimeOffset Expires,
        Func<CancellationToken, Task<string>> Apply);
}
