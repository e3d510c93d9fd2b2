namespace QuadaNex.Client.Wpf.Services.Updates;

/// <summary>
/// Manifeste de mise à jour : version, URL de l'installeur et son SHA-256.
/// </summary>
public sealed record UpdateManifest(string Version, string Url, string Sha256, string? Changelog = null, bool Mandatory = false);
