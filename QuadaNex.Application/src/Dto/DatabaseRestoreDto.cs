namespace QuadaNex.Application.Dto;

/// <summary>Represents the outcome of a database restore operation.</summary>
public sealed record DatabaseRestoreDto(DatabaseBackupDto SafetyBackup);
