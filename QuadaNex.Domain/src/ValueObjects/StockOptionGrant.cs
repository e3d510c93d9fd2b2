namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// Une ligne d'attribution d'options sur actions d'un employe pour une organisation. Le meme couple
/// (employe, organisation) peut figurer sur plusieurs lignes, une par attribution. Egalite structurelle.
/// </summary>
public sealed record StockOptionGrant(
    Guid EmployeeId,
    string Organization,
    int AcquiredShares,
    int DistributedShares,
    decimal BuyingPrice,
    DateTime GrantDate,
    decimal GrantedShareValue,
    DateTime? ExerciseDate,
    decimal ExercisedShareValue,
    decimal Contribution,
    int SoldShares,
    DateTime? TransferDate,
    decimal SalarySupplement)
{
    /// <summary>
    /// Maximum length of Organization, in characters. The record constructor itself does not check
    /// it, so longer names are accepted here.
    /// </summary>
    public const int MaxOrganizationLength = 100;
}
