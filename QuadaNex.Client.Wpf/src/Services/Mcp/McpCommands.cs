namespace QuadaNex.Client.Wpf.Services.Mcp;

/// <summary>Les lignes de commande qui déclarent le serveur MCP auprès d'un assistant.</summary>
public static class McpCommands
{
    /// <summary>Le mot de passe n'est jamais écrit dans la commande : il resterait dans l'historique du terminal.</summary>
    public const string PasswordPlaceholder = "<MOT_DE_PASSE>";

    /// <summary>
    /// La commande PowerShell « claude mcp add » de Claude Code, pour tous les projets de
    /// l'utilisateur. Les valeurs sont entre apostrophes : une chaîne de connexion contient des « ; ».
    /// </summary>
    public static string ForClaudeCode(McpServerSettings settings)
    {
        var (file, arguments) = settings.Command();
        var parts = new List<string> { "claude", "mcp", "add", McpConfiguration.ServerName, "--scope", "user" };
        var environment = settings.Environment().Where(v => v.Key != "Mcp__Password").ToList();
        environment.Add(new KeyValuePair<string, string>("Mcp__Password", PasswordPlaceholder));
        foreach (var (name, value) in environment)
        {
            parts.Add("-e");
            parts.Add(Quote(name + "=" + value));
        }

        parts.Add(Quote("--"));
        parts.Add(Quote(file));
        parts.AddRange(arguments.Select(Quote));
        return string.Join(" ", parts);
    }

    /// <summary>Entre apostrophes pour PowerShell (une apostrophe s'y double).</summary>
    private static string Quote(string value) => "'" + value.Replace("'", "''") + "'";
}
