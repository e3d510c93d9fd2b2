namespace QuadaNex.Client.Wpf.Services.Spreadsheets;

/// <summary>Une colonne d'un classeur exporté : son titre, le format de ses cellules et sa largeur (en caractères).</summary>
public sealed record ExcelColumn(string Header, ExcelFormat Format, double Width);
