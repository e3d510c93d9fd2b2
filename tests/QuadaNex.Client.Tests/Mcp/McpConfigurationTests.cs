using System.Text.Json.Nodes;
using QuadaNex.Client.Wpf.Services.Mcp;

namespace QuadaNex.Client.Tests.Mcp;

/// <summary>L'entrée QuadaNex posée dans la configuration MCP d'un assistant, et le bloc à coller ailleurs.</summary>
public sealed class McpConfigurationTests
{
    [Fact]
    public void The_quadanex_entry_is_merged_into_the_file_and_given_as_a_snippet()
    {
        // Un fichier de Claude Desktop avec un autre serveur, une ancienne entrée (autre casse, un
        // mot de passe), un réglage à lui, un commentaire et une virgule finale.
        const string existing = """
            {
              // réglages de l'assistant
              "mcpServers": {
                "autre": { "command": "autre.exe" },
                "QuadaNex": { "command": "ancien.exe", "env": { "Mcp__Password": "secret" } }
              },
              "theme": "dark",
            }
            """;
        // Sans mot de passe saisi : celui déjà écrit est gardé. Une DLL passe par le lanceur dotnet.
        var settings = new McpServerSettings(@"C:\QuadaNex\Mcp\QuadaNex.Mcp.dll", " Server=db;Database=paie ", "admin", null, "Société Atlas", true);
        var merged = McpConfiguration.Merge(existing, settings);

        var root = JsonNode.Parse(merged)!;
        Assert.Equal("dark", (string?)root["theme"]);
        var servers = root["mcpServers"]!.AsObject();
        Assert.Equal(["autre", "quadanex"], servers.Select(s => s.Key));
        Assert.Equal("autre.exe", (string?)servers["autre"]!["command"]);
        var entry = servers["quadanex"]!;
        Assert.Equal("dotnet", (string?)entry["command"]);
        Assert.Equal([@"C:\QuadaNex\Mcp\QuadaNex.Mcp.dll"], entry["args"]!.AsArray().Select(a => (string?)a));
        Assert.Equal(
            ["ConnectionStrings__QuadaNex=Server=db;Database=paie", "Mcp__UserName=admin", "Mcp__Company=Société Atlas",
             "Mcp__ReadOnly=true", "Mcp__Password=secret"],
            entry["env"]!.AsObject().Select(v => v.Key + "=" + (string?)v.Value));
        // Relue, l'entrée rend les paramètres : la DLL, les valeurs nettoyées, le mot de passe gardé.
        Assert.Equal(settings with { ConnectionString = "Server=db;Database=paie", Password = "secret" }, McpConfiguration.Read(merged));

        // Le bloc à coller : la seule entrée QuadaNex, sans mot de passe, accents écrits tels quels.
        var snippet = McpConfiguration.Snippet(settings with { ExecutablePath = @"C:\QuadaNex\Mcp\QuadaNex.Mcp.exe", ReadOnly = false });
        var alone = JsonNode.Parse(snippet)!["mcpServers"]!.AsObject();
        Assert.Equal("quadanex", Assert.Single(alone).Key);
        Assert.Equal(@"C:\QuadaNex\Mcp\QuadaNex.Mcp.exe", (string?)alone["quadanex"]!["command"]);
        Assert.Empty(alone["quadanex"]!["args"]!.AsArray());
        Assert.Equal(["ConnectionStrings__QuadaNex", "Mcp__UserName", "Mcp__Company"], alone["quadanex"]!["env"]!.AsObject().Select(v => v.Key));
        Assert.Contains("\"Société Atlas\"", snippet);
    }
}
