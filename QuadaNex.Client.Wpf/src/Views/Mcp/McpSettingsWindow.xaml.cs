/*
 * Edits the QuadaNex entry in Claude Desktop's JSON configuration file, and hands the same
 * settings to other assistants through the clipboard. The constructor reads the file once into
 * _saved and fills each box from it, falling back to the arguments and then to defaults. Each
 * button first calls Read to turn the boxes into an McpServerSettings. Test runs a probe, the two
 * copy buttons fill the clipboard, and Save and Remove go through Write, which replaces the whole
 * file. After a successful write _saved is updated, so that ShowClaudeState can refresh the hint
 * and the Remove button.
 */
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.Services.Mcp;

namespace QuadaNex.Client.Wpf.Views.Mcp;

/// <summary>
/// Connects an assistant to the company's own database, read only. The settings already saved in the configuration
/// file of Claude Desktop are filled in ; copying is there for the other assistants, which all speak the same protocol.
/// </summary>
public partial class McpSettingsWindow : Window
{
    private readonly string _configPath;
    /// <summary>
    /// The QuadaNex entry as last read from the file, or null. Its Password is what lets the
    /// password box be left blank.
    /// </summary>
    private McpServerSettings? _saved;

    public McpSettingsWindow(string? companyCode, string? localConnectionString, string configPath,
        string? executablePath = null)
    {
        InitializeComponent();

        _configPath = configPath;
        _saved = McpConfiguration.Read(ReadConfig());

        // A saved name counts only when it is non-empty; otherwise the box falls back to
        // "assistant".
        UserBox.Text = _saved?.UserName is { Length: > 0 } user ? user : "assistant";
        // Precedence is the saved value, then the caller's code, then an empty box.
        CompanyBox.Text = _saved?.Company ?? companyCode ?? string.Empty;
        ReadOnlyBox.IsChecked = _saved?.ReadOnly ?? false;

        // On the workstation the local database is the company's, and is what the server reads. On the network there
        // is none to offer, and the chaîne de connexion is left to the user.
        ConnectionBox.Text = _saved?.ConnectionString ?? localConnectionString ?? string.Empty;

        ExecutableBox.Text = _saved?.ExecutablePath is { Length: > 0 } executable
            ? executable
            : executablePath ?? McpConfiguration.DefaultExecutablePath;

        // The hint appears only when the file already holds a password.
        PasswordHint.Visibility = string.IsNullOrEmpty(_saved?.Password) ? Visibility.Collapsed : Visibility.Visible;

        // The wording depends on whether the caller supplied a local connection string, not on
        // what the box ended up showing.
        ConnectionHint.Text = localConnectionString is null
            ? "Poste en réseau : le serveur MCP lit directement la base SQL Server du serveur (pas l'API). Saisissez sa chaîne de connexion, accessible depuis ce poste."
            : "La base de ce poste, la même que celle du logiciel.";

        // The hint follows the program's path as it is typed.
        ExecutableBox.TextChanged += (_, _) => ShowExecutableState();
        ShowExecutableState();

        ShowClaudeState();
    }

    private void ShowExecutableState()
    {
        var executable = ExecutableBox.Text.Trim();
        // A blank path counts as missing without touching the disk; a path that exists is taken as
        // installed, without further checks.
        var installed = executable.Length > 0 && File.Exists(executable);

        ExecutableHint.Text = installed
            ? "Serveur MCP installé."
            : "Serveur MCP introuvable : relancez l'installateur de QuadaNex et cochez « Connexion aux assistants IA ».";

        // The hint uses the muted theme brush when the program is found, and the red used for
        // errors in ShowStatus when it is not.
        ExecutableHint.Foreground = installed
            ? (System.Windows.Media.Brush)FindResource("FormMutedBrush")
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xDC, 0x26, 0x26));
    }

    private void ShowClaudeState()
    {
        ClaudeHint.Text = (_saved is null ? "QuadaNex n'est pas encore dans la configuration de Claude Desktop" : "QuadaNex est configuré dans Claude Desktop")
            + $" ({_configPath}). Le mot de passe y est écrit en clair, dans votre profil Windows. Redémarrez Claude Desktop après un changement.";
        // Remove is enabled only while the file holds a QuadaNex entry.
        RemoveButton.IsEnabled = _saved is not null;
    }

    private async void Test_Click(object sender, RoutedEventArgs e)
    {
        // The probe needs a real password, so a blank box is filled from the saved one.
        var settings = Read(requirePassword: true);

        if (settings is null)
        {
            return;
        }

        // The button stays disabled while the probe runs, which stops parallel runs; finally
        // re-enables it even after an exception.
        TestButton.IsEnabled = false;
        ShowStatus("Démarrage du serveur MCP et connexion du compte…", error: false);

        try
        {
            var result = await McpServerProbe.TestAsync(settings);
            // The error flag is the inverse of the probe's success.
            ShowStatus(result.Message, !result.Success, result.Success);
        }
        catch (Exception exception)
        {
            // An async void handler has no caller to catch for it, so every failure is logged and
            // shown here.
            Serilog.Log.Warning(exception, "Test du serveur MCP en échec");
            ShowStatus($"Échec du test : {exception.GetBaseException().Message}", error: true);
        }
        finally
        {
            TestButton.IsEnabled = true;
        }
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        // The snippet carries the password, so a typed or saved one is required.
        var settings = Read(requirePassword: true);

        if (settings is null)
        {
            return;
        }

        try
        {
            Clipboard.SetText(McpConfiguration.Snippet(settings));
            ShowStatus("Configuration copiée : collez-la dans les serveurs MCP de votre assistant (elle contient le mot de passe du compte).", error: false, success: true);
        }
        catch (ExternalException exception)
        {
            ShowStatus($"Le presse-papiers n'est pas disponible : {exception.Message}", error: true);
        }
    }

    private void ClaudeCodeCommand_Click(object sender, RoutedEventArgs e)
    {
        // No password in the command itself : it would sit in the shell history.
        var settings = Read(requirePassword: false, needPassword: false);

        if (settings is null)
        {
            return;
        }

        try
        {
            Clipboard.SetText(McpCommands.ForClaudeCode(settings));
            ShowStatus("Commande copiée : collez-la dans un terminal PowerShell, remplacez <MOT_DE_PASSE> par le mot de passe du compte, puis lancez-la.", error: false, success: true);
        }
        catch (ExternalException exception)
        {
            ShowStatus($"Le presse-papiers n'est pas disponible : {exception.Message}", error: true);
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // A blank password box passes null to Merge, which alone decides what becomes of the
        // stored password.
        var settings = Read(requirePassword: false);

        if (settings is null)
        {
            return;
        }

        if (Write(existing => McpConfiguration.Merge(existing, settings)))
        {
            // The entry is re-read from disk rather than taken from settings, so _saved matches
            // what Merge actually wrote.
            _saved = McpConfiguration.Read(ReadConfig());
            // The typed password is not kept in the window once it has been written.
            PasswordBox.Clear();
            PasswordHint.Visibility = Visibility.Visible;
            ShowClaudeState();
            ShowStatus($"QuadaNex est enregistré dans {_configPath} : redémarrez Claude Desktop (quitter depuis la barre des tâches), puis posez votre question.", error: false, success: true);
        }
    }

    private void Remove_Click(object sender, RoutedEventArgs e)
    {
        if (Write(McpConfiguration.Remove))
        {
            // No re-read is needed here: after Remove the file holds no QuadaNex entry.
            _saved = null;
            PasswordHint.Visibility = Visibility.Collapsed;
            ShowClaudeState();
            ShowStatus("QuadaNex est retiré de Claude Desktop (les autres serveurs sont gardés). Redémarrez Claude Desktop.", error: false, success: true);
        }
    }

    /// <summary>Writes the configuration file in place, after a copy of the previous one, through a temporary file.</summary>
    private bool Write(Func<string?, string> change)
    {
        try
        {
            // The change is applied to the file as it is now on disk, not as it was when the
            // window opened.
            var existing = ReadConfig();
            // Merge or Remove may throw JsonException on a malformed file; since nothing has been
            // written yet, the file stays untouched.
            var json = change(existing);

            Directory.CreateDirectory(Path.GetDirectoryName(_configPath)!);

            // The file of Claude Desktop is the user's : a copy is kept, and the file is replaced whole.
            if (existing is not null)
            {
                // The backup is overwritten on each write, so it only holds the state before the
                // latest one.
                File.Copy(_configPath, _configPath + ".avant-quadanex.bak", overwrite: true);
            }

            var temp = _configPath + ".tmp";
            // The text is written without a byte-order mark, and to a temporary file first. If
            // writing fails midway, the real file is still whole.
            File.WriteAllText(temp, json, new UTF8Encoding(false));
            File.Move(temp, _configPath, overwrite: true);
            return true;
        }
        catch (JsonException)
        {
            ShowStatus($"Le fichier de configuration de Claude Desktop n'est pas un JSON valide ; il n'a pas été modifié : {_configPath}", error: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            ShowStatus($"La configuration de Claude Desktop n'a pas pu être écrite : {exception.Message}", error: true);
        }

        // Returning false tells the caller to leave _saved and the hints as they were.
        return false;
    }

    private string? ReadConfig()
    {
        try
        {
            // A file that exists but cannot be read yields null, the same as a missing file.
            return File.Exists(_configPath) ? File.ReadAllText(_configPath) : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// The checks run in order: user, program, connection, then password. requirePassword fills a
    /// blank box from the saved password, and needPassword false drops any password. For example,
    /// with a blank box and a saved password, Test gets the saved one, Save gets null, and the
    /// Claude Code command always gets null without any password check.
    /// </summary>
    private McpServerSettings? Read(bool requirePassword, bool needPassword = true)
    {
        var user = UserBox.Text.Trim();
        var executable = ExecutableBox.Text.Trim();

        if (user.Length == 0)
        {
            return Fail("Saisissez le compte QuadaNex de l'assistant.");
        }

        if (executable.Length == 0)
        {
            return Fail("Indiquez le programme du serveur MCP.");
        }

        if (ConnectionBox.Text.Trim().Length == 0)
        {
            return Fail("Saisissez la chaîne de connexion de la base de données.");
        }

        var password = PasswordBox.Password.Length > 0 ? PasswordBox.Password : null;

        if (needPassword && password is null && string.IsNullOrEmpty(_saved?.Password))
        {
            return Fail("Saisissez le mot de passe du compte.");
        }

        if (requirePassword && password is null)
        {
            // With the default needPassword, the check above guarantees that _saved holds a
            // password whenever the box is blank.
            password = _saved!.Password;
        }

        // A command meant for a terminal carries no password at all.
        if (!needPassword)
        {
            password = null;
        }

        // A whitespace company becomes null, and an indeterminate tickbox counts as not read-only.
        return new McpServerSettings(executable, ConnectionBox.Text.Trim(), user, password,
            NullIfEmpty(CompanyBox.Text), ReadOnlyBox.IsChecked == true);
    }

    private McpServerSettings? Fail(string message)
    {
        ShowStatus(message, error: true);
        return null;
    }

    private static string? NullIfEmpty(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    private void ShowStatus(string message, bool error, bool success = false)
    {
        StatusText.Text = message;
        // Red for errors takes precedence over green for success; gray marks a neutral message.
        StatusText.Foreground = new System.Windows.Media.SolidColorBrush(error
            ? System.Windows.Media.Color.FromRgb(0xDC, 0x26, 0x26)
            : success ? System.Windows.Media.Color.FromRgb(0x04, 0x78, 0x57) : System.Windows.Media.Color.FromRgb(0x6B, 0x72, 0x80));
        StatusText.Visibility = Visibility.Visible;
    }
}
