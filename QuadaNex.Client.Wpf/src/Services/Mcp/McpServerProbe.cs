using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace QuadaNex.Client.Wpf.Services.Mcp;

/// <summary>
/// Essai du serveur MCP comme un assistant le lancerait : le processus démarre avec les paramètres,
/// échange la poignée de main du protocole (JSON-RPC sur l'entrée et la sortie standard), donne
/// la liste de ses outils, puis un outil de lecture vérifie que le compte se connecte au dossier.
/// </summary>
public static class McpServerProbe
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(45);

    /// <summary>L'outil de lecture appelé pour vérifier le compte : sans argument, il ouvre la session.</summary>
    private const string AccountCheckTool = "list_exercices";

    public static async Task<(bool Success, string Message)> TestAsync(McpServerSettings settings)
    {
        var (file, arguments) = settings.Command();
        var start = new ProcessStartInfo(file)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
        };
        foreach (var argument in arguments)
            start.ArgumentList.Add(argument);
        foreach (var (name, value) in settings.Environment())
            start.Environment[name] = value;

        using var process = new Process { StartInfo = start };
        var errors = new StringBuilder();
        process.ErrorDataReceived += (_, e) =>
        {
            if (e.Data is not null)
                lock (errors) errors.AppendLine(e.Data);
        };

        try
        {
            process.Start();
        }
        catch (Win32Exception exception)
        {
            return (false, $"Le serveur MCP n'a pas pu être lancé ({file}) : {exception.Message}");
        }

        process.BeginErrorReadLine();
        using var timeout = new CancellationTokenSource(Timeout);
        try
        {
            await SendAsync(process, new JsonObject
            {
                ["jsonrpc"] = "2.0", ["id"] = 1, ["method"] = "initialize",
                ["params"] = new JsonObject
                {
                    ["protocolVersion"] = "2025-06-18",
                    ["capabilities"] = new JsonObject(),
                    ["clientInfo"] = new JsonObject { ["name"] = "QuadaNex", ["version"] = "1.0" },
                },
            });
            var server = await ReceiveAsync(process, 1, timeout.Token);
            await SendAsync(process, new JsonObject { ["jsonrpc"] = "2.0", ["method"] = "notifications/initialized" });

            await SendAsync(process, new JsonObject { ["jsonrpc"] = "2.0", ["id"] = 2, ["method"] = "tools/list" });
            var tools = (await ReceiveAsync(process, 2, timeout.Token))["tools"] as JsonArray;

            await SendAsync(process, new JsonObject
            {
                ["jsonrpc"] = "2.0", ["id"] = 3, ["method"] = "tools/call",
                ["params"] = new JsonObject { ["name"] = AccountCheckTool, ["arguments"] = new JsonObject() },
            });
            var call = await ReceiveAsync(process, 3, timeout.Token);
            if (call["isError"] is JsonValue flag && flag.TryGetValue<bool>(out var failed) && failed)
                return (false, "Le serveur MCP répond, mais la lecture du dossier sous ce compte échoue : " + Content(call));

            var name = server["serverInfo"]?["name"]?.ToString() ?? "QuadaNex.Mcp";
            return (true, $"Connexion réussie : {name} répond, le compte « {settings.UserName} » ouvre le dossier, "
                          + $"{tools?.Count ?? 0} outil(s) disponible(s){(settings.ReadOnly ? " en lecture seule" : string.Empty)}.");
        }
        catch (OperationCanceledException)
        {
            return (false, $"Le serveur MCP ne répond pas ({Timeout.TotalSeconds:0} s)." + Details(errors));
        }
        catch (EndOfStreamException)
        {
            // Le processus s'est arrêté : sa sortie d'erreur dit pourquoi (chaîne de connexion absente…).
            await WaitForExitAsync(process);
            return (false, "Le serveur MCP s'est arrêté." + Details(errors));
        }
        catch (McpProbeException exception)
        {
            return (false, exception.Message + Details(errors));
        }
        finally
        {
            try
            {
                if (!process.HasExited)
                    process.Kill(entireProcessTree: true);
            }
            catch (Exception exception) when (exception is InvalidOperationException or Win32Exception)
            {
                // Déjà arrêté entre-temps.
            }
        }
    }

    private static async Task SendAsync(Process process, JsonObject message)
    {
        try
        {
            await process.StandardInput.WriteLineAsync(message.ToJsonString());
            await process.StandardInput.FlushAsync();
        }
        catch (IOException)
        {
            // L'entrée est fermée : le processus est arrêté.
            throw new EndOfStreamException();
        }
    }

    /// <summary>Lit les messages jusqu'à la réponse <paramref name="id"/> et rend son résultat ; les notifications sont passées.</summary>
    private static async Task<JsonObject> ReceiveAsync(Process process, int id, CancellationToken cancellationToken)
    {
        while (true)
        {
            var line = await process.StandardOutput.ReadLineAsync(cancellationToken) ?? throw new EndOfStreamException();
            JsonObject? message;
            try
            {
                message = JsonNode.Parse(line) as JsonObject;
            }
            catch (JsonException)
            {
                throw new McpProbeException("Le serveur MCP écrit autre chose que le protocole sur sa sortie : « "
                                            + (line.Length > 120 ? line[..120] + "…" : line) + " ».");
            }

            if (message?["id"] is not JsonValue answer || !answer.TryGetValue<int>(out var answered) || answered != id)
                continue;
            if (message["error"] is JsonObject error)
                throw new McpProbeException("Le serveur MCP refuse la demande : " + (error["message"]?.ToString() ?? error.ToJsonString()));
            return message["result"] as JsonObject ?? new JsonObject();
        }
    }

    private static string Content(JsonObject result) =>
        result["content"] is JsonArray content
            ? string.Join(" ", content.OfType<JsonObject>().Select(c => c["text"]?.ToString()).Where(t => !string.IsNullOrWhiteSpace(t)))
            : string.Empty;

    private static async Task WaitForExitAsync(Process process)
    {
        using var wait = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        try
        {
            await process.WaitForExitAsync(wait.Token);
        }
        catch (OperationCanceledException)
        {
        }
    }

    private static string Details(StringBuilder errors)
    {
        string text;
        lock (errors) text = errors.ToString().Trim();
        return text.Length == 0 ? string.Empty : "\n" + (text.Length > 600 ? "…" + text[^600..] : text);
    }

    /// <summary>Une réponse du serveur qui met fin à l'essai.</summary>
    private sealed class McpProbeException(string message) : Exception(message);
}
