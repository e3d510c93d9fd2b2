/*
 * Hands out a document number for a numbering type: it loads the stored policy, or builds one for
 * the current company with the default prefix, then reads, advances and saves it.
 */
namespace QuadaNex.Application.Commands;

using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

/// <summary>Reserves the next numbering number for a document type.</summary>
internal static class NumberingSupport
{
    public static async Task<string> ReserveAsync(INumberingPolicyRepository policies, ICompanyScopeProvider companyScope,
        NumberingType type, string defaultPrefix, CancellationToken cancellationToken)
    {
        var policy = await policies.GetByDocumentTypeAsync(type, cancellationToken)
            ?? new NumberingPolicy(companyScope.CurrentCompanyId, type, defaultPrefix, 1);
        var number = policy.NextNumber();
        // The number is read before advancing, so the caller gets the value the policy held when
        // loaded.
        policy.Advance();
        await policies.SaveAsync(policy, cancellationToken);
        return number;
    }
}
