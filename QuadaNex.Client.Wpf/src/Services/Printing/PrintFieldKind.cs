namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>La nature d'un champ d'impression.</summary>
public enum PrintFieldKind
{
    /// <summary>Un texte.</summary>
    Text = 0,
    /// <summary>Un montant.</summary>
    Amount = 1,
    /// <summary>Un nombre.</summary>
    Number = 2,
    /// <summary>Une date.</summary>
    Date = 3,
    /// <summary>Une condition.</summary>
    Condition = 4,
    /// <summary>Une image.</summary>
    Image = 5,
}
