using System;
using System.Collections.Generic;

namespace QuadaNex.Client.Wpf.Services.Mcp;

/// <summary>
/// Les paramètres de lancement du serveur MCP : le client IA lance lui-même ce processus, qui lui expose
/// des outils pour lire les données du dossier.
/// </summary>
public sealed record McpServerSettings(
    string ExecutablePath,
    string? ConnectionString,
    string UserName,
    string? Password,
    string? Company,
    bool ReadOnly)
{
    /// <summary>
    /// Le lancement du serveur : une DLL passe par le lanceur .NET, un exécutable est lancé directement.
    /// </summary>
    public (string File, IReadOnlyList<string> Arguments) Command() =>
        ExecutablePath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
        ? ("dotnet", new[] { ExecutablePath })
        : (ExecutablePath, Array.Empty<string>());

    /// <summary>
    /// Les paramètres passent par les variables d'environnement du processus fils. Une valeur vide n'est
    /// pas transmise : on retombe sur ce que la configuration du serveur a déjà.
    /// </summary>
    public IReadOnlyList<KeyValuePair<string, string>> Environment()
    {
        var variables = new List<KeyValuePair<string, string>>();

        // Blank or whitespace values are dropped and the rest trimmed, so an empty field never
        // overrides the server's configuration.
        void Add(string name, string? value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                variables.Add(new KeyValuePair<string, string>(name, value.Trim()));
        }

        // The double underscore is the .NET configuration separator, so this key reaches the
        // server as ConnectionStrings:QuadaNex.
        Add("ConnectionStrings__QuadaNex", ConnectionString);
        Add("Mcp__UserName", UserName);
        // The password is checked with IsNullOrEmpty and passed untrimmed, unlike the other
        // values: a password of spaces is still sent, and its surrounding spaces are kept.
        if (!string.IsNullOrEmpty(Password)) variables.Add(new KeyValuePair<string, string>("Mcp__Password", Password));
        Add("Mcp__Company", Company);
        // A false flag is not sent at all, so the server's own configured read-only value applies.
        if (ReadOnly) variables.Add(new KeyValuePair<string, string>("Mcp__ReadOnly", "true"));
        return variables;
    }
}
