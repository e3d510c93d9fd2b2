using QuadaNex.Application.Accounting;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Commands;

/// <summary>Remplit les comptes comptables vides avec les numéros par défaut.</summary>
public sealed record InitializeAccountingAccountsCommand;

/// <summary>Remplit les comptes comptables vides avec les numéros par défaut.</summary>
public sealed class InitializeAccountingAccountsCommandHandler(
    IAccountingSettingsRepository settings,
    ICompanyScopeProvider companyScope) : IHandler<InitializeAccountingAccountsCommand, int>
{
    /// <summary>Ne touche pas à ce qui est déjà saisi. Renvoie le nombre de comptes remplis.</summary>
    public async Task<int> HandleAsync(InitializeAccountingAccountsCommand command, CancellationToken cancellationToken = default)
    {
        // Without saved settings a new record for the current company is created, and it is saved
        // only if at least one account gets filled.
        var current = await settings.GetAsync(cancellationToken) ?? new AccountingSettings(companyScope.CurrentCompanyId);
        // Every AccountKey is put in the dictionary first, so the indexer below finds each key
        // from the defaults even when the settings lack it, provided the defaults use AccountKey
        // values.
        var accounts = Enum.GetValues<Domain.Enums.AccountKey>().ToDictionary(key => key, key => current.AccountOf(key));
        var filled = 0;
        foreach (var (key, defaultAccount) in AccountingDefaults.Accounts)
        {
            // Only blank or whitespace accounts take the default; accounts already typed are never
            // overwritten.
            if (string.IsNullOrWhiteSpace(accounts[key]))
            {
                accounts[key] = defaultAccount;
                filled++;
            }
        }

        // Returning before saving leaves the settings unwritten when nothing was missing, so
        // running this twice makes no second change.
        if (filled == 0)
        {
            return 0;
        }

        current.SetAccounts(accounts);
        await settings.SaveAsync(current, cancellationToken);
        return filled;
    }
}

/// <summary>Ajoute les rubriques de bulletin standard qui n'existent pas encore dans le dossier.</summary>
public sealed record InitializeEarningsCommand;

public sealed class InitializeEarningsCommandHandler(IEarningRepository earnings, ICompanyScopeProvider companyScope) : IHandler<InitializeEarningsCommand, int>
{
    /// <summary>Les rubriques déjà présentes sont gardées telles quelles. Renvoie le nombre de rubriques ajoutées.</summary>
    public Task<int> HandleAsync(InitializeEarningsCommand command, CancellationToken cancellationToken = default) =>
        EarningSupport.AddDefaultsAsync(earnings, companyScope.CurrentCompanyId, newCompany: false, cancellationToken);
}

/// <summary>Charge le calendrier des jours fériés légaux pour un exercice.</summary>
public sealed record InitializeHolidaysCommand(Guid? ExerciceId = null);
