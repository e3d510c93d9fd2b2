namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>Le pivot d'un état nominatif.</summary>
public enum StatementLayout
{
    /// <summary>Un relevé par employé, ses mois en lignes.</summary>
    ByEmployee,

    /// <summary>Un relevé par mois, ses employés en lignes.</summary>
    ByMonth,
}
