/*
 * Logs an operator in, or renews an expired session for a fixed account, and stores the returned
 * token and account in the shared SecuritySession. In renewal mode the user name is read-only, the
 * connection button is hidden and the remembered user name is left unchanged. A successful login
 * closes with true. Choosing a new connection saves it, sets ConnectionChanged and closes with
 * false, so callers tell it apart from a cancel by that flag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Services;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Operator login and connection selection.</summary>
public partial class LoginWindow : Window
{
    private readonly IAccountService _accounts;
    private readonly SecuritySession _session;
    private readonly bool _renewal;

    /// <summary>True when the operator changed the server connection.</summary>
    public bool ConnectionChanged { get; private set; }

    /// <param name="renewUserName">When set, the window only renews the session of that account.</param>
    public LoginWindow(IAccountService accounts, SecuritySession session, string connectionDescription, string? renewUserName = null)
    {
        InitializeComponent();
        _accounts = accounts;
        _session = session;
        _renewal = renewUserName is not null;

        ConnectionText.Text = connectionDescription;
        ConnectionText.ToolTip = connectionDescription;

        if (_renewal)
        {
            Title = "Session expirée";
            TitleText.Text = "Session expirée";
            IntroText.Text = "Votre session a expiré. Saisissez à nouveau votre mot de passe pour continuer sans perdre votre travail.";
            IntroText.Visibility = Visibility.Visible;
            UserNameInput.Text = renewUserName;
            UserNameInput.IsReadOnly = true;
            CancelButton.Content = "Annuler";
            ConnectionButton.Visibility = Visibility.Collapsed;
        }
        else
        {
            // A normal login starts from the last user name that logged in successfully, or blank.
            UserNameInput.Text = ClientPreferences.LastUserName ?? string.Empty;
        }

        Loaded += (_, _) =>
        {
            // Focus goes to whichever field still needs input, the name when empty and otherwise
            // the password.
            if (string.IsNullOrEmpty(UserNameInput.Text))
            {
                UserNameInput.Focus();
            }
            else
            {
                PasswordInput.Focus();
            }

            UpdateCapsLock();
        };
        // Caps Lock can change while another window has focus, so the warning is refreshed on key
        // events and on activation.
        PreviewKeyDown += (_, _) => UpdateCapsLock();
        PreviewKeyUp += (_, _) => UpdateCapsLock();
        Activated += (_, _) => UpdateCapsLock();
    }

    /// <summary>Warns when Caps Lock is on.</summary>
    private void UpdateCapsLock()
    {
        CapsLockText.Visibility = Keyboard.IsKeyToggled(Key.CapsLock) ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void LoginClick(object sender, RoutedEventArgs e)
    {
        // The name must contain non-space characters, while the password only has to be non-empty
        // and is sent untrimmed.
        if (string.IsNullOrWhiteSpace(UserNameInput.Text) || PasswordInput.Password.Length == 0)
        {
            ErrorText.Text = "Saisissez votre identifiant et votre mot de passe.";
            return;
        }

        SetBusy(true);
        ErrorText.Text = string.Empty;
        try
        {
            // Surrounding spaces are removed, so " op1 " logs in and is remembered as "op1".
            var userName = UserNameInput.Text.Trim();
            var result = await _accounts.LoginAsync(new LoginRequest(userName, PasswordInput.Password));
            // The session is updated before DialogResult closes the window, so the caller sees the
            // new token as soon as ShowDialog returns.
            _session.Token = result.Token;
            _session.Account = result.Account;
            PasswordInput.Clear();
            if (!_renewal)
            {
                ClientPreferences.LastUserName = userName;
            }

            DialogResult = true;
        }
        catch (Exception ex)
        {
            // The innermost exception's message is shown, and the password is cleared and
            // refocused for a retry.
            ErrorText.Text = ex.GetBaseException().Message;
            PasswordInput.Clear();
            PasswordInput.Focus();
        }
        finally
        {
            // SetBusy(false) also runs after a success, while the window is already closing.
            SetBusy(false);
        }
    }

    /// <summary>
    /// Every input is disabled while LoginAsync is pending, which stops a second submission.
    /// </summary>
    private void SetBusy(bool busy)
    {
        LoginButton.IsEnabled = !busy;
        ConnectionButton.IsEnabled = !busy;
        CancelButton.IsEnabled = !busy;
        UserNameInput.IsEnabled = !busy;
        PasswordInput.IsEnabled = !busy;
        LoginButton.Content = busy ? "Connexion en cours…" : "Se connecter";
        // A null cursor restores the inherited one.
        Cursor = busy ? System.Windows.Input.Cursors.Wait : null;
    }

    private void ConnectionClick(object sender, RoutedEventArgs e)
    {
        var dialog = new ModeSelectionWindow(ConnectionSettings.Load()) { Owner = this };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // ApiBaseUrl is treated as non-null once the selection dialog returned true.
            new ConnectionSettings(dialog.SelectedMode, dialog.ApiBaseUrl!).Save();
        }
        catch (Exception ex)
        {
            ErrorText.Text = "La connexion n'a pas pu être enregistrée : " + ex.GetBaseException().Message;
            // If the save fails, the window stays open and ConnectionChanged keeps its value.
            return;
        }

        ConnectionChanged = true;
        // Setting DialogResult false closes the window, and the caller reads ConnectionChanged to
        // know it must reconnect.
        DialogResult = false;
    }
}
