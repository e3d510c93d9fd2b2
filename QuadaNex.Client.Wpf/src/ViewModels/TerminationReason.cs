namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Les motifs de fin de contrat présentés à la saisie.</summary>
public enum TerminationReason
{
    /// <summary>Licenciement.</summary>
    Dismissal,
    /// <summary>Licenciement pour faute grave.</summary>
    DismissalForSeriousMisconduct,
    /// <summary>Licenciement abusif.</summary>
    UnfairDismissal,
    /// <summary>Démission.</summary>
    Resignation,
    /// <summary>Fin du contrat à terme.</summary>
    EndOfFixedTerm,
    /// <summary>Accord des parties.</summary>
    MutualAgreement,
}
