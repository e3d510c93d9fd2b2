/*
 * Shows a message pre-filled from a draft, checks the recipients and subject, then sends it
 * through the mail service. The constructor copies the draft into the fields and keeps the draft's
 * attachment paths. Send_Click disables the buttons while the send is awaited, records the
 * recipients in SentTo, and sets a true dialog result once sending succeeds. Validation and send
 * errors appear inline in the status text.
 */
using System.IO;
using System.Windows;
using QuadaNex.Client.Wpf.Services.Mail;

namespace QuadaNex.Client.Wpf.Views.Mail;

/// <summary>Fenêtre de composition d'un message, prérempli par une <see cref="MailDraft"/>.</summary>
public partial class MailComposeWindow : Window
{
    private readonly IMailService _mail;
    private readonly IReadOnlyList<string> _attachments;

    public MailComposeWindow(IMailService mail, MailDraft draft)
    {
        InitializeComponent();
        _mail = mail;
        // The full attachment paths are kept for sending, while the list below shows only the file
        // names.
        _attachments = draft.Attachments;

        var settings = mail.Settings;
        // When the sender name is blank, only the address is shown; otherwise the form is "Name
        // <address>".
        FromText.Text = "De : " + (string.IsNullOrWhiteSpace(settings.SenderName)
            ? settings.SenderAddress
            : $"{settings.SenderName} <{settings.SenderAddress}>");
        ToBox.Text = draft.To ?? string.Empty;
        SubjectBox.Text = draft.Subject;
        BodyBox.Text = draft.Body;
        AttachmentList.ItemsSource = draft.Attachments.Select(Path.GetFileName).ToList();

        // Focus goes to the To box when it is empty and to the body otherwise; the cast gives both
        // branches of the conditional a common type.
        Loaded += (_, _) => (string.IsNullOrWhiteSpace(ToBox.Text) ? (UIElement)ToBox : BodyBox).Focus();
    }

    /// <summary>Destinataires du message envoyé ; vide tant qu'aucun message n'est parti.</summary>
    public IReadOnlyList<string> SentTo { get; private set; } = Array.Empty<string>();

    private async void Send_Click(object sender, RoutedEventArgs e)
    {
        var to = MailService.SplitAddresses(ToBox.Text);
        var cc = MailService.SplitAddresses(CcBox.Text);

        if (to.Count == 0)
        {
            Show("Saisissez au moins un destinataire.");
            return;
        }
        // To addresses are checked before Cc addresses, and only the first invalid one is
        // reported.
        var invalid = to.Concat(cc).FirstOrDefault(address => !MailService.IsValidAddress(address));
        if (invalid != null)
        {
            Show($"L'adresse « {invalid} » n'est pas valide.");
            return;
        }
        if (string.IsNullOrWhiteSpace(SubjectBox.Text))
        {
            Show("Saisissez l'objet du message.");
            return;
        }

        // Both buttons stay disabled while sending, so the message cannot be sent twice or the
        // window cancelled mid-send.
        SendButton.IsEnabled = false;
        CancelButton.IsEnabled = false;
        SendButton.Content = "Envoi…";
        StatusText.Visibility = Visibility.Collapsed;

        try
        {
            // The subject is trimmed but the body is not. CopyBox.IsChecked is a nullable bool, so
            // the comparison with true treats null as false.
            await _mail.SendAsync(new OutgoingMail(to, cc, SubjectBox.Text.Trim(), BodyBox.Text, _attachments, CopyBox.IsChecked == true));
            SentTo = to;
            DialogResult = true;
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "Envoi d'e-mail échoué : {Subject}", SubjectBox.Text);
            // GetBaseException returns the innermost exception, whose message is usually the most
            // specific.
            Show("Le message n'a pas pu être envoyé : " + ex.GetBaseException().Message);
        }
        finally
        {
            // The finally block restores the buttons even after a failure, so the user can correct
            // the fields and retry.
            SendButton.IsEnabled = true;
            CancelButton.IsEnabled = true;
            SendButton.Content = "Envoyer";
        }
    }

    private void Show(string message)
    {
        StatusText.Text = message;
        StatusText.Visibility = Visibility.Visible;
    }
}
