/*
 * Changes the signed-in user's password. It checks locally that the new password and its
 * confirmation match, sends the current and new passwords to IAccountService, and closes with
 * DialogResult true on success; otherwise it shows the error message.
 */
using System.Windows;
using QuadaNex.Application.Security;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Changement du mot de passe de l'utilisateur connecté.</summary>
public partial class ChangePasswordWindow : Window
{
    private readonly IAccountService _accounts;

    public ChangePasswordWindow(IAccountService accounts)
    {
        InitializeComponent();
        _accounts = accounts;
        // Focus is set on Loaded because the control cannot take focus before the window is shown.
        Loaded += (_, _) => CurrentInput.Focus();
    }

    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        // A mismatch is reported without calling the service.
        if (NewInput.Password != ConfirmInput.Password)
        {
            ErrorText.Text = "La confirmation ne correspond pas au nouveau mot de passe.";
            return;
        }

        // The button stays disabled during the call, so a second click cannot send a second
        // request. The finally block turns it back on.
        SaveButton.IsEnabled = false;
        ErrorText.Text = string.Empty;
        try
        {
            // Le serveur vérifie le mot de passe actuel et refuse un nouveau mot de passe vide.
            await _accounts.ChangePasswordAsync(new ChangePasswordRequest(CurrentInput.Password, NewInput.Password));
            MessageBox.Show(this, "Le mot de passe a été changé.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.GetBaseException().Message;
        }
        finally
        {
            SaveButton.IsEnabled = true;
        }
    }
}
