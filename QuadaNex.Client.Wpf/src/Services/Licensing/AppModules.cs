namespace QuadaNex.Client.Wpf.Services.Licensing;

/// <summary>
/// Codes de fonctionnalité sous licence ("produits") et leurs libellés.
/// </summary>
public static class AppModules
{
    // Ce logiciel de paie n'expose qu'un module : la Paie.
    public const string Payroll = "PAYE_MODULE";

    /// <summary>
    /// Case-insensitive keys, so "paye_module" finds the same label as "PAYE_MODULE".
    /// </summary>
    private static readonly Dictionary<string, string> Labels = new(StringComparer.OrdinalIgnoreCase)
    {
        [Payroll] = "Paie",
        ["SALES_MODULE"] = "Ventes",
        ["PURCHASE_MODULE"] = "Achats",
        ["STOCK_MODULE"] = "Stock",
        ["CASH_MODULE"] = "Caisse",
    };

    /// <summary>
    /// An unknown code is returned as is instead of throwing, so any feature name can be shown.
    /// </summary>
    public static string Describe(string feature) => Labels.TryGetValue(feature, out var label) ? label : feature;
}
