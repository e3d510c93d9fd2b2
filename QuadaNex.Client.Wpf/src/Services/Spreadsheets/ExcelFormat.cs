namespace QuadaNex.Client.Wpf.Services.Spreadsheets;

/// <summary>
/// Les typages distingués à l'export Excel.
/// </summary>
public enum ExcelFormat
{
    /// <summary>Le texte.</summary>
    Text = 0,

    /// <summary>Une quantité.</summary>
    Quantity = 3,

    /// <summary>Un montant.</summary>
    Amount = 2,

    /// <summary>Un taux ou un pourcentage.</summary>
    Percent = 4,

    /// <summary>Un entier.</summary>
    Integer = 5,

    /// <summary>La date.</summary>
    Date = 1,
}
