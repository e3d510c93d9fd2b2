/*
 * Lets the user choose between local and remote client modes and, for remote mode, validates and
 * normalizes a server base address before accepting it. The constructor copies the incoming
 * settings into the controls and the public properties, and the radio buttons toggle the address
 * controls through ModeSelectionChanged. Continue and Check Connection both parse and normalize
 * the typed address into ApiBaseUrl first, because ValidateRemoteApiAsync reads that property to
 * call the health endpoint with a five-second timeout. The dialog closes with true only in local
 * mode or after a successful health check, and callers read SelectedMode and ApiBaseUrl
 * afterwards.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using QuadaNex.Client.Wpf.Services;

namespace QuadaNex.Client.Wpf.Views
{
    public partial class ModeSelectionWindow : Window
    {
        private const string HealthEndpoint = "api/health";

        public ClientMode SelectedMode { get; private set; }
        public string ApiBaseUrl { get; private set; }

        /// <summary>
        /// Kept so that choosing local mode gives back the incoming address rather than whatever
        /// was typed into the disabled box.
        /// </summary>
        private readonly string _initialApiBaseUrl;

        public ModeSelectionWindow(ConnectionSettings current)
        {
            SelectedMode = current.Mode;
            ApiBaseUrl = current.ApiBaseUrl;
            _initialApiBaseUrl = current.ApiBaseUrl;

            InitializeComponent();

            ApiBaseUrlTextBox.Text = current.ApiBaseUrl;
            LocalModeRadioButton.IsChecked = current.Mode == ClientMode.Local;
            RemoteModeRadioButton.IsChecked = current.Mode == ClientMode.Remote;

            // The handlers are attached after IsChecked is set, so the initial checks raise
            // nothing and the explicit call below applies the enablement for the starting mode.
            LocalModeRadioButton.Checked += ModeSelectionChanged;
            RemoteModeRadioButton.Checked += ModeSelectionChanged;

            ModeSelectionChanged(this, new RoutedEventArgs());
        }

        private void ModeSelectionChanged(object sender, RoutedEventArgs e)
        {
            var remote = RemoteModeRadioButton.IsChecked == true;
            ApiBaseUrlTextBox.IsEnabled = remote;
            CheckConnectionButton.IsEnabled = remote;
            // Clearing the message on every switch drops a stale result from an earlier check.
            ValidationMessageTextBlock.Text = string.Empty;
        }

        private async void Continue_Click(object sender, RoutedEventArgs e)
        {
            SelectedMode = RemoteModeRadioButton.IsChecked == true ? ClientMode.Remote : ClientMode.Local;

            if (SelectedMode == ClientMode.Remote)
            {
                ApiBaseUrl = ApiBaseUrlTextBox.Text.Trim();
                if (!Uri.TryCreate(ApiBaseUrl, UriKind.Absolute, out var uri) || !IsAcceptedServerUri(uri))
                {
                    ValidationMessageTextBlock.Text = "Saisissez l'adresse HTTPS du serveur (http:// n'est accepté que pour un serveur sur ce poste).";
                    return;
                }
                // The trailing slash matters because HttpClient resolves the relative health path
                // against BaseAddress; a base path ending in /app becomes /app/, so api/health
                // lands under it instead of replacing app.
                ApiBaseUrl = uri.AbsoluteUri.TrimEnd('/') + "/";

                if (!await ValidateRemoteApiAsync())
                {
                    return;
                }
            }
            else
            {
                // Local mode discards the typed address.
                ApiBaseUrl = _initialApiBaseUrl;
            }

            // The health check is awaited above, so the window may have been closed in the
            // meantime; DialogResult is then left unset.
            if (!IsVisible)
            {
                return;
            }

            DialogResult = true;
        }

        private async void CheckConnection_Click(object sender, RoutedEventArgs e)
        {
            ApiBaseUrl = ApiBaseUrlTextBox.Text.Trim();
            if (!Uri.TryCreate(ApiBaseUrl, UriKind.Absolute, out var uri) || !IsAcceptedServerUri(uri))
            {
                ValidationMessageTextBlock.Text = "Saisissez l'adresse HTTPS du serveur (http:// n'est accepté que pour un serveur sur ce poste).";
                return;
            }
            ApiBaseUrl = uri.AbsoluteUri.TrimEnd('/') + "/";
            await ValidateRemoteApiAsync();
        }

        /// <summary>
        /// HTTPS is accepted for any host, while plain HTTP is accepted only when the host is
        /// loopback, such as localhost or 127.0.0.1.
        /// </summary>
        private static bool IsAcceptedServerUri(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttps ||
                   (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback);
        }

        /// <summary>
        /// Writes its progress and outcome into the validation text and returns true only for a
        /// success status; Continue_Click depends on the result, while CheckConnection_Click
        /// ignores it.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ValidateRemoteApiAsync()
        {
            ValidationMessageTextBlock.Text = "Vérification de la connexion au serveur…";
            try
            {
                using var httpClient = new HttpClient { BaseAddress = new Uri(ApiBaseUrl), Timeout = TimeSpan.FromSeconds(5) };
                var response = await httpClient.GetAsync(HealthEndpoint);
                if (!response.IsSuccessStatusCode)
                {
                    ValidationMessageTextBlock.Text = $"Le serveur a répondu avec une erreur ({(int)response.StatusCode} {response.ReasonPhrase}).";
                    return false;
                }
                ValidationMessageTextBlock.Text = "Le serveur est joignable et opérationnel.";
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including the timeout, DNS or TLS errors, is caught and reported
                // through the innermost exception's message.
                ValidationMessageTextBlock.Text = "Le serveur est injoignable : " + ex.GetBaseException().Message;
                return false;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
