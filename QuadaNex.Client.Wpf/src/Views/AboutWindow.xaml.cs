/*
 * Shows the version and label/value details in an about window, with buttons to open the logs and
 * print templates folders in Explorer and to copy every detail to the clipboard.
 */
using System.IO;
using System.Windows;

namespace QuadaNex.Client.Wpf.Views;

public partial class AboutWindow : Window
{
	private readonly string _logsFolder;
	private readonly string _templatesFolder;
	private readonly IReadOnlyList<(string Label, string Value)> _details;

	public AboutWindow(string version, IReadOnlyList<(string Label, string Value)> details, string logsFolder, string templatesFolder)
	{
		InitializeComponent();
		_logsFolder = logsFolder;
		_templatesFolder = templatesFolder;
		// Both folder paths are appended to the caller's details, so three details become five
		// rows, both on screen and in the copied text.
		_details = [.. details, ("Journaux", logsFolder), ("Modèles d'impression", templatesFolder)];
		ProductText.Text = $"Smart-mill Nova {version}";
		// WPF binding reads properties, not tuple fields, so each tuple is projected to an
		// anonymous object.
		Details.ItemsSource = _details.Select(d => new { d.Label, d.Value }).ToArray();
	}

	private void OpenLogs_Click(object sender, RoutedEventArgs e) => OpenFolder(_logsFolder);

	private void OpenTemplates_Click(object sender, RoutedEventArgs e) => OpenFolder(_templatesFolder);

	private void Copy_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			// The product line comes first, then one "Label : Value" line per detail.
			Clipboard.SetText(ProductText.Text + Environment.NewLine + string.Join(Environment.NewLine, _details.Select(d => $"{d.Label} : {d.Value}")));
		}
		catch (System.Runtime.InteropServices.ExternalException)
		{
			// Another process holds the clipboard open. Ignore.
		}
	}

	private void OpenFolder(string folder)
	{
		try
		{
			// The folder is created if it is missing, so Explorer opens it instead of failing; the
			// quotes keep paths with spaces intact.
			Directory.CreateDirectory(folder);
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
		{
			MessageBox.Show(this, $"Le dossier n'a pas pu être ouvert : {exception.Message}", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
		}
	}
}
