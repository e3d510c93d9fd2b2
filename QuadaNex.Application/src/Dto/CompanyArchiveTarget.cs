using System;

namespace QuadaNex.Application.Dto;

/// <summary>
/// Cible d'une archive applicative (avant lecture du fichier).
/// </summary>
public sealed record CompanyArchiveTarget(Guid CompanyId, string? Code, bool Replace);
