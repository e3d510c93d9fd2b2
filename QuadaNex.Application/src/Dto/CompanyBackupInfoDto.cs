using System;

namespace QuadaNex.Application.Dto;

/// <summary>
/// Métadonnées lues depuis le manifest d'une archive applicatif.
/// </summary>
public sealed record CompanyBackupInfoDto(
    Guid CompanyId,
    string Name,
    string? Code,
    string? IceNumber,
    string? IfNumber,
    DateTime CreatedAt,
    string CreatedBy,
    string AppVersion,
    string SchemaVersion,
    int Employees,
    int Exercices,
    int Payslips
);
