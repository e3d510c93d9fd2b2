using System.Threading;
using System.Threading.Tasks;

namespace QuadaNex.Client.Wpf.Services;

/// <summary>
/// Exécute le handler enregistré pour le type d'une entrée.
/// </summary>
internal interface IHandlerInvoker
{
    /// <summary>Route l'entrée au handler enregistré pour son type.</summary>
    /// <typeparam name="TInput">Le type d'entrée.</typeparam>
    /// <typeparam name="TResult">Le résultat attendu.</typeparam>
    /// <param name="input">L'entrée.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le résultat du handler.</returns>
    Task<TResult> InvokeAsync<TInput, TResult>(TInput input, CancellationToken cancellationToken)
        where TInput : class;
}
