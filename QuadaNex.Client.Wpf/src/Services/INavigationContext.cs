namespace QuadaNex.Client.Wpf.Services;

/// <summary>
/// Porte les objets que les écrans passent d'une vue à l'autre — un employé ouvert depuis un
/// listing, un prêt depuis sa liste.
/// </summary>
public interface INavigationContext
{
    /// <summary>Dépose un objet sous une clé.</summary>
    /// <param name="key">La clé.</param>
    /// <param name="value">L'objet.</param>
    void Set(string key, object? value);

    /// <summary>Lit un objet sans le retirer.</summary>
    /// <param name="key">La clé.</param>
    /// <returns>L'objet, ou null s'il est absent.</returns>
    object? Get(string key);

    /// <summary>Lit un objet typé sans le retirer.</summary>
    /// <typeparam name="T">Le type attendu.</typeparam>
    /// <param name="key">La clé.</param>
    /// <returns>L'objet, ou <see langword="default"/> s'il est absent ou d'un autre type.</returns>
    T? Get<T>(string key);

    /// <summary>Lit un objet typé et le retire — la clé ne fuit pas d'une visite à l'autre.</summary>
    /// <typeparam name="T">Le type attendu.</typeparam>
    /// <param name="key">La clé.</param>
    /// <returns>L'objet, ou <see langword="default"/> s'il est absent ou d'un autre type.</returns>
    T? Take<T>(string key);

    /// <summary>Retire une clé.</summary>
    /// <param name="key">La clé.</param>
    void Remove(string key);

    /// <summary>Indique si une clé est déposée.</summary>
    /// <param name="key">La clé.</param>
    /// <returns>
    /// <see langword="true"/> si la clé est déposée ; <see langword="false"/> dans le cas contraire.
    /// </returns>
    bool Contains(string key);

    /// <summary>Vide le contexte.</summary>
    void Clear();
}
