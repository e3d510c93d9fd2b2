using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Réponse de la fenêtre de choix du dossier : le dossier à ouvrir, ou null pour en créer un.
/// </summary>
public sealed record CompanyChoice(CompanyDto? Company);
