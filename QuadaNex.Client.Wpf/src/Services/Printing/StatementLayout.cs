namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>Le pivot d'un état nominatif.</summary>
public enum StatementLayout
{
    /// <summary>Un relevé cumulé sur la plage, une ligne par salarié.</summary>
    ByEmployee,

    /// <summary>Un relevé mois par mois, une ligne par mois.</summary>
    ByMonth,
}
