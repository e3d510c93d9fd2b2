namespace QuadaNex.Application.Dto;

/// <summary>Represents a database backup artifact.</summary>
public sealed record DatabaseBackupDto(string FilePath, long SizeBytes, DateTime CreatedAt);
