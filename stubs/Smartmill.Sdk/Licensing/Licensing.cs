// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
// Ce stand-in REFUSE TOUJOURS la licence : aucune clé, aucun fichier, aucune date ni aucun réglage ne
// produit une licence active. Le client s'arrête donc au dialogue de licence.

namespace Smartmill.Sdk.Licensing;

/// <summary>Réglages de la licence.</summary>
public sealed class LicenseOptions
{
    /// <summary>Adresse du serveur d'activation.</summary>
    public string LicenseEndpoint { get; set; } = string.Empty;

    /// <summary>Dossiers d'anciennes versions où chercher une licence déjà installée.</summary>
    public string[] LegacyAppFolderNames { get; set; } = [];

    /// <summary>Reçoit les erreurs de licence, avec le contexte où elles sont survenues.</summary>
    public Action<Exception, string>? OnError { get; set; }
}

/// <summary>L'état de la licence : active ou non, pourquoi, et ce qu'elle ouvre.</summary>
public sealed class LicenseContext
{
    private LicenseContext(string message) => Message = message;

    /// <summary>Toujours faux dans ce stand-in.</summary>
    public bool IsActive => false;

    /// <summary>La raison du refus.</summary>
    public string Message { get; }

    /// <summary>Jamais chargée dans ce stand-in.</summary>
    public Standard.Licensing.License? License => null;

    public IEnumerable<string> Features => [];

    internal static LicenseContext Refused(string message) => new(message);
}

/// <summary>Tient la licence en cours.</summary>
public sealed class LicenseManager
{
    internal const string Refusal = "Aucune licence valide : ce poste utilise une version de substitution du SDK, qui n'active aucune licence.";

    public LicenseManager(LicenseOptions options) => Current = LicenseContext.Refused(Refusal);

    public LicenseContext Current { get; private set; }

    public bool HasFeature(string feature) => Current.IsActive && Current.Features.Contains(feature, StringComparer.OrdinalIgnoreCase);

    public void SetCurrent(LicenseContext context) => Current = context ?? throw new ArgumentNullException(nameof(context));
}

/// <summary>Active une paire (e-mail, clé) : la réponse remplace la licence en cours, même refusée.</summary>
public sealed class LicenseActivator
{
    public LicenseActivator(LicenseOptions options, LicenseManager manager) => Manager = manager;

    public LicenseManager Manager { get; }

    /// <summary>Refuse toujours, quelle que soit la paire.</summary>
    public Task<LicenseContext> ActivateAsync(string email, string activationKey)
    {
        var context = LicenseContext.Refused("Activation refusée : " + LicenseManager.Refusal);
        Manager.SetCurrent(context);
        return Task.FromResult(context);
    }
}

/// <summary>Ce qu'une activation antérieure a laissé sur le poste.</summary>
public sealed record StoredLicense(string? Email, string? ActivationKey);

/// <summary>Le stockage local de la licence ; ce stand-in n'en garde aucune.</summary>
public sealed class LicenseStorage
{
    public LicenseStorage(LicenseOptions options)
    {
    }

    /// <summary>Rien n'est jamais stocké : null.</summary>
    public StoredLicense? Load() => null;
}
