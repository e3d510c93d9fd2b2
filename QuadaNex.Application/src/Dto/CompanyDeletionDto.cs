using System;

namespace QuadaNex.Application.Dto;

/// <summary>
/// Informations nécessaires pour afficher, demander et exécuter
/// la suppression/anonymisation légale d'un dossier de paie.
/// </summary>
public sealed record CompanyDeletionDto(
    Guid Id,
    string Name,
    string? Code,
    string SafetyCopyPath);
