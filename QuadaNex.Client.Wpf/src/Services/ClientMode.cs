namespace QuadaNex.Client.Wpf.Services;

/// <summary>Le mode d'exécution du client.</summary>
public enum ClientMode
{
    /// <summary>Monoposte : base locale.</summary>
    Local = 0,
    /// <summary>Réseau ou Internet : base centralisée.</summary>
    Remote = 1,
}
