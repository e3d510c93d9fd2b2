namespace QuadaNex.Application.Ports;

/// <summary>Donne le périmètre d'entreprise en cours.</summary>
public interface ICompanyScopeProvider
{
    /// <summary>
    /// Every repository query is read within this company's scope.
    /// </summary>
    Guid CurrentCompanyId { get; }
    /// <summary>
    /// The user id as a string.
    /// </summary>
    string CurrentUserId { get; }
}

/// <summary>Change l'entreprise en cours.</summary>
public interface ICompanyScopeSelector
{
    /// <summary>
    /// Changes the company that CurrentCompanyId returns from now on.
    /// </summary>
    void Select(Guid companyId);
}
