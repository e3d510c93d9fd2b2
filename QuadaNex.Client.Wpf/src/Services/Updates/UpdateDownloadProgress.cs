namespace QuadaNex.Client.Wpf.Services.Updates;

/// <summary>
/// Instantané de progression du téléchargement de l'installeur.
/// </summary>
public readonly record struct UpdateDownloadProgress(long BytesReceived, long? TotalBytes, bool IsVerifying = false);
