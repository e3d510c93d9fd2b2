/*
 * Wraps another handler and, only when the input type's name ends in "Command", adds one audit
 * entry after the inner call returns; other inputs pass through untouched. The properties it reads
 * are looked up once per closed generic type and cached in static fields, so each entry costs only
 * the property reads. If the inner handler throws, no audit code runs. A failure while building or
 * writing the entry is caught, so the caller still gets the result.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;

namespace QuadaNex.Application.Diagnostics;

/// <summary>
/// Chemin des Commands : écrit l'entrée du registre APRÈS le succès —
/// un échec d'écriture ne doit pas annuler une opération déjà validée.
/// La référence se lit par réflexion (Number, Reference, FileName, Code…)
/// plutôt que par une interface sur chaque résultat.
/// </summary>
internal sealed class AuditDecorator<TInput, TResult>(
    IHandler<TInput, TResult> inner, IAuditRepository audit,
    SecuritySession session, ILoggerFactory? loggers = null) : IHandler<TInput, TResult>
    where TInput : class
{
    private static readonly bool IsCommand =
        typeof(TInput).Name.EndsWith("Command", StringComparison.Ordinal);

    /// <summary>
    /// Strips the suffix, so an input type named "ArchiveCommand" is recorded as "Archive".
    /// </summary>
    private static readonly string Operation = IsCommand
        ? typeof(TInput).Name[..^"Command".Length]
        : typeof(TInput).Name;

    private static readonly PropertyInfo? InputId = Property(typeof(TInput), "Id");
    private static readonly PropertyInfo? InputAction = Property(typeof(TInput), "Action");
    private static readonly PropertyInfo? ResultId =
        Property(typeof(TResult), "Id") ?? Property(typeof(TResult), "InvoiceId");

    /// <summary>
    /// The candidate names are tried in this order. The first one that exists, is readable and is
    /// typed string wins, so an integer "Code" is skipped in favour of a later string "Name".
    /// </summary>
    private static readonly PropertyInfo? ResultReference =
        new[] { "Number", "InvoiceNumber", "Code", "Name", "Label", "FileName" }
            .Select(name => Property(typeof(TResult), name))
            .FirstOrDefault(property => property?.PropertyType == typeof(string));

    public async Task<TResult> HandleAsync(TInput input, CancellationToken cancellationToken = default)
    {
        var result = await inner.HandleAsync(input, cancellationToken);
        if (!IsCommand) return result;

        try
        {
            // The input's Id takes priority, and the result's Id or InvoiceId is only the
            // fallback. Either one counts only if it is a non-empty Guid, so target may end up
            // null.
            var target = AsId(InputId?.GetValue(input)) ?? (result is null ? null : AsId(ResultId?.GetValue(result)));
            var reference = result is null ? null : ResultReference?.GetValue(result) as string;
            var userName = session.Account?.UserName ?? "système";

            // CancellationToken.None keeps a caller cancelling after success from aborting the
            // entry. The timestamp is local time.
            await audit.AddAsync(new AuditEntryDto(
                Guid.NewGuid(), DateTime.Now, userName, Operation,
                InputAction?.GetValue(input)?.ToString(), target, reference), CancellationToken.None);
        }
        catch (Exception severed)
        {
            // Écriture de trace en échec : la commande a réussi, on signale sans propager.
            var logger = loggers?.CreateLogger("QuadaNex.Audit");
            // Without a logger factory the failure is dropped silently.
            if (logger is null) return result;
            logger.LogWarning(severed, "{Operation} : journal d'audit non écrit", Operation);
        }

        return result;
    }

    private static PropertyInfo? Property(Type type, string name)
    {
        var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        // Rejecting write-only properties keeps the later GetValue calls from throwing.
        return property is { CanRead: true } ? property : null;
    }

    private static Guid? AsId(object? value) =>
        value is Guid identifier && identifier != Guid.Empty ? identifier : null;
}
