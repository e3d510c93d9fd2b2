/*
 * Times the inner handler and logs one entry chosen by the outcome, then rethrows the same
 * exception so callers see no difference. The catch clauses are tried in order, so an exception
 * taken by an earlier clause never reaches a later one.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Diagnostics;

/// <summary>
/// Journalise toutes les opérations : debug = succès, information = session
/// absente ou expirée, warning = refus métier ou d'accès, error = panne imprévue.
/// </summary>
internal sealed class HandlerLoggingDecorator<TInput, TResult>(
    IHandler<TInput, TResult> inner, ILogger logger) : IHandler<TInput, TResult>
    where TInput : class
{
    private static readonly string Operation = typeof(TInput).Name;

    public async Task<TResult> HandleAsync(TInput input, CancellationToken cancellationToken = default)
    {
        var watch = Stopwatch.StartNew();

        try
        {
            var result = await inner.HandleAsync(input, cancellationToken);
            // Elapsed time is recorded only for success and unexpected failures.
            logger.LogDebug("{Operation} terminé en {Elapsed} ms", Operation, watch.ElapsedMilliseconds);
            return result;
        }
        catch (AuthenticationRequiredException)
        {
            logger.LogInformation("{Operation} : session absente ou expirée", Operation);
            throw;
        }
        catch (Exception businessOrDenied)
            when (businessOrDenied is DomainException or AccessDeniedException)
        {
            // Only the message is logged, with no stack trace, since these are expected refusals.
            logger.LogWarning("{Operation} refusé : {Message}", Operation, businessOrDenied.Message);
            throw;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Annulation volontaire : ce n'est pas une panne, pas d'entrée d'erreur.
            throw;
        }
        catch (Exception severed)
        {
            logger.LogError(severed, "{Operation} a échoué après {Elapsed} ms", Operation, watch.ElapsedMilliseconds);
            throw;
        }
    }
}
