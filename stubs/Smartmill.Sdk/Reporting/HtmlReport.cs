// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.

namespace Smartmill.Sdk.Reporting.Html;

/// <summary>Un document en HTML et la page où l'imprimer.</summary>
public sealed record HtmlReport(string Html, PageLayout Layout);

/// <summary>Format de page et marges, en millimètres.</summary>
public sealed record PageLayout(double Width, double Height, double Top, double Bottom, double Left, double Right)
{
    public static PageLayout A4 { get; } = new(210, 297, 20, 20, 20, 20);
}
