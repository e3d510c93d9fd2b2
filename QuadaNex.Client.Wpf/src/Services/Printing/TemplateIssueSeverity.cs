namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>La gravité d'un point relevé sur un modèle.</summary>
public enum TemplateIssueSeverity
{
    /// <summary>Une erreur.</summary>
    Error,

    /// <summary>Un avertissement.</summary>
    Warning,
}
