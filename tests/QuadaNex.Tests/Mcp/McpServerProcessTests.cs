/*
 * These tests start the MCP server as a separate dotnet process and talk JSON-RPC to it line by
 * line over standard input and output. Start sets the environment that decides whether the server
 * runs, which database it targets and whether it is read-only. AskAsync sends one request and
 * reads output lines until it finds the answer carrying the same id. The tests check the exit code
 * when no connection string is given, and the advertised tool list in normal and read-only mode.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace QuadaNex.Tests.Mcp;

/// <summary>Le serveur lancé comme un agent le lance : <c>dotnet QuadaNex.Mcp.dll</c>, dialogue sur stdio.</summary>
public class McpServerProcessTests
{
    /// <summary>
    /// Every read or wait on the child process is capped at this duration, so a hung server fails
    /// the test instead of blocking it.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);

    /// <summary>
    /// These tools are advertised in both modes. The read-only theory case expects exactly this
    /// set.
    /// </summary>
    private static readonly string[] ReadTools =
    [
        "list_exercices", "list_periods", "list_earnings", "list_funds", "search_employees", "get_employee",
        "get_period_summary", "list_payslips", "get_payslip", "list_alerts", "get_leave_balances", "get_dashboard",
        "get_headcount_stats", "simulate_salary", "get_accounting_journal", "check_declarations",
        "get_legal_parameters", "get_payroll_settings", "compare_periods", "explain_payslip",
    ];

    /// <summary>
    /// These tools appear only when the read-only setting is absent. They are added to the read
    /// tools for the expected list.
    /// </summary>
    private static readonly string[] WriteTools =
    [
        "set_payslip_variables", "create_payslips", "calculate_payslips", "add_absence", "update_salary",
        "tag_employees", "add_payslip_earning", "add_payslip_fund",
    ];

    /// <summary>
    /// The server DLL is expected next to the test binaries. All three streams are redirected so
    /// the test can drive the protocol and capture error text.
    /// </summary>
    private static Process Start(string? connectionString, string? readOnly)
    {
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "QuadaNex.Mcp.dll")])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
            UseShellExecute = false,
        };
        // Server settings come from environment variables, where a double underscore maps to a
        // configuration section. The connection string and read-only flag vary per test, and the
        // credentials stay fixed.
        start.Environment["ConnectionStrings__QuadaNex"] = connectionString;
        start.Environment["Mcp__UserName"] = "admin";
        start.Environment["Mcp__Password"] = "123456";
        start.Environment["Mcp__Company"] = null;
        start.Environment["Mcp__ReadOnly"] = readOnly;
        return Process.Start(start)!;
    }

    [Fact]
    public async Task Without_a_connection_string_the_server_exits_1_with_its_message()
    {
        using var server = Start(null, null);
        // Standard error is read to the end before waiting for exit. This way a child writing a
        // lot of error text cannot block on a full pipe while the test waits for it to exit.
        var error = await server.StandardError.ReadToEndAsync().WaitAsync(Patience);
        await server.WaitForExitAsync().WaitAsync(Patience);

        // Exit code 1 together with the message checks that the missing connection string is
        // reported, rather than the process failing some other way.
        Assert.Equal(1, server.ExitCode);
        Assert.Contains("chaîne de connexion absente", error);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("true")]
    public async Task With_a_connection_string_it_answers_initialize_and_lists_its_tools(string? readOnly)
    {
        // Aucun serveur SQL n'écoute là : ni initialize ni tools/list n'ouvrent la base.
        using var server = Start("Server=127.0.0.1,1;Database=QuadaNex;User Id=sa;Password=x;TrustServerCertificate=True;Connect Timeout=1", readOnly);
        try
        {
            // The initialize answer must name the server. The request id 1 is what AskAsync
            // matches on.
            var initialize = await AskAsync(server, 1, """{"jsonrpc":"2.0","id":1,"method":"initialize","params":{"protocolVersion":"2025-06-18","capabilities":{},"clientInfo":{"name":"tests","version":"1.0"}}}""");
            Assert.Equal("QuadaNex.Mcp", initialize.GetProperty("serverInfo").GetProperty("name").GetString());
            // This is a notification with no id, so the server sends no reply. It is written
            // directly instead of through AskAsync.
            await server.StandardInput.WriteLineAsync("""{"jsonrpc":"2.0","method":"notifications/initialized"}""");

            var tools = (await AskAsync(server, 2, """{"jsonrpc":"2.0","id":2,"method":"tools/list"}"""))
                .GetProperty("tools").EnumerateArray().Select(t => t.GetProperty("name").GetString()!).Order().ToList();
            // Both lists are sorted, so the server's tool order does not matter. With the
            // read-only flag set to "true", the write tools must be absent.
            Assert.Equal((readOnly is null ? ReadTools.Concat(WriteTools) : ReadTools).Order(), tools);

            // Fermer l'entrée arrête le serveur normalement.
            server.StandardInput.Close();
            // The test waits for the exit code 0 that follows closing the input, instead of
            // killing the process.
            await server.WaitForExitAsync().WaitAsync(Patience);
            Assert.Equal(0, server.ExitCode);
        }
        finally
        {
            // If an assertion failed before the normal shutdown, the process is killed so it does
            // not outlive the test.
            if (!server.HasExited)
                server.Kill();
        }
    }

    /// <summary>Envoie une requête (une ligne JSON) et rend le résultat de la réponse portant cet id.</summary>
    private static async Task<JsonElement> AskAsync(Process server, int id, string request)
    {
        await server.StandardInput.WriteLineAsync(request);
        // The request is flushed so the server sees it at once. Otherwise it could sit in the
        // buffer while the loop below waits for a reply.
        await server.StandardInput.FlushAsync();
        // The loop skips any line whose id differs or that has no id, such as notifications or log
        // lines in JSON form. It stops only at the answer to this request.
        while (true)
        {
            // A null line means the server closed its output. The exception then carries whatever
            // the server wrote to standard error, to explain why.
            var line = await server.StandardOutput.ReadLineAsync().WaitAsync(Patience)
                ?? throw new InvalidOperationException("Le serveur a fermé sa sortie : " + await server.StandardError.ReadToEndAsync());
            var message = JsonDocument.Parse(line).RootElement;
            // Only the result member of the matching answer is returned. An error answer without
            // result would throw from GetProperty.
            if (message.TryGetProperty("id", out var answered) && answered.GetInt32() == id)
                return message.GetProperty("result");
        }
    }
}
