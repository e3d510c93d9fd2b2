using Smartmill.Sdk.Licensing;

using QuadaNex.Client.Wpf.Services.Licensing;

using Standard.Licensing;

namespace QuadaNex.Client.Wpf.Coordinators;

/// <summary>
/// État et relais de la licence côté poste : la licence en cours, ses modules, la liste lisible que
/// l'écran affiche, et <see cref="ChangeAsync"/> qui active une paire (e-mail, clé) et ne la garde
/// que si elle convient.
/// </summary>
public sealed class LicenseCoordinator
{
    private const string PayrollFeature = "PAYE_MODULE";

    private readonly LicenseActivator _activator;
    private readonly LicenseStorage _storage;

    /// <summary>Câble activateur et stockage déjà construits.</summary>
    public LicenseCoordinator(LicenseActivator activator, LicenseStorage storage)
    {
        _activator = activator;
        _storage = storage;
    }

    /// <summary>La licence en cours, telle que tenue par le gestionnaire de licence.</summary>
    public LicenseContext Current => _activator.Manager.Current;

    /// <summary>Vrai si la licence active inclut le module Paie.</summary>
    public bool HasPayroll => Current.IsActive && _activator.Manager.HasFeature(PayrollFeature);

    /// <summary>Les modules que la licence expose, avec leur libellé.</summary>
    public IReadOnlyList<(string Label, bool Enabled)> GetModules()
    {
        // Unlike HasPayroll, this ignores whether the licence is active, so an expired licence
        // still shows the module as enabled.
        return [("Paie", _activator.Manager.HasFeature(PayrollFeature))];
    }

    /// <summary>Les lignes à montrer à l'utilisateur, avec leur libellé.</summary>
    public IReadOnlyList<(string Label, string Value)> Describe()
    {
        LicenseContext context = Current;
        // License may be null when no licence is loaded; only the state row is shown then.
        License license = context.License;

        List<(string, string)> rows =
        [
            ("État", context.IsActive ? "Active" : context.Message)
        ];

        if (license is not null)
        {
            string? name = license.Customer?.Name;
            string? email = license.Customer?.Email;
            rows.Add(("Titulaire", string.IsNullOrEmpty(name) ? "—" : name));
            rows.Add(("Courriel", string.IsNullOrEmpty(email) ? "—" : email));
            rows.Add(("Type", license.Type.ToString()));
            // The short date pattern follows the current culture.
            rows.Add(("Expire le", license.Expiration.ToString("d")));
            rows.Add(("Identifiant", license.Id.ToString()));
        }

        // Storage read failures come back as null here, so the description never throws because of
        // a damaged store.
        string? key = ReadActivationKey();
        if (key is not null)
        {
            rows.Add(("Clé d'activation", Mask(key)));
        }

        // The payroll feature is left out whatever its casing, since it is already covered by the
        // module list.
        string[] others = [.. context.Features
            .Where(feature => !string.Equals(feature, PayrollFeature, StringComparison.OrdinalIgnoreCase))];
        if (others.Length > 0)
        {
            rows.Add(("Autres logiciels / fonctions",
                string.Join(", ", others.Select(AppModules.Describe))));
        }

        return rows;
    }

    /// <summary>Active la paire puis rétablit l'état antérieur si la nouvelle licence est inactive ou n'inclut pas le module Paie ; le retour annonce le résultat.</summary>
    public async Task<(bool Ok, string Outcome)> ChangeAsync(string email, string activationKey)
    {
        // Captured before activation, because activating replaces the manager's current licence
        // even when the result is refused.
        LicenseContext previous = _activator.Manager.Current;
        LicenseContext context = await _activator.ActivateAsync(email, activationKey);
        if (context.IsActive && _activator.Manager.HasFeature(PayrollFeature))
        {
            return (true, context.Message);
        }

        // Restores the previous licence so that a key without payroll cannot lock the user out of
        // a working licence.
        _activator.Manager.SetCurrent(previous);
        return (false, context.IsActive
            ? "Cette licence n'inclut pas le module Paie."
            : context.Message);
    }

    /// <summary>Clé mémorisée lors d'une activation antérieure, si elle existe.</summary>
    public string? ReadActivationKey()
    {
        try
        {
            string? key = _storage.Load()?.ActivationKey;
            // An empty stored key is treated as absent.
            return string.IsNullOrEmpty(key) ? null : key;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Adresse courriel titulaire de la licence stockée, si elle existe.</summary>
    public string? ReadEmail()
    {
        try
        {
            return _storage.Load()?.Email;
        }
        catch (Exception)
        {
            return null;
        }
    }

    // Jamais la clé entière dans l'interface : assez de signes pour reconnaître, trop peu pour rejouer.
    private static string Mask(string key) => key.Length > 8
        ? key[..4] + new string('•', key.Length - 8) + key[^4..]
        : new string('•', key.Length);
}
