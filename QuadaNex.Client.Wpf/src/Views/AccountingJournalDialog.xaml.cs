/*
 * Handles the accounting journal's export requests: it asks for a path, writes CSV or XLSX, and
 * reports success or failure through notifications.
 */
using System.IO;
using System.Text;
using Microsoft.Win32;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

public partial class AccountingJournalDialog
{
	public AccountingJournalDialog(AccountingJournalViewModel viewModel, INotificationService notifications)
	{
		InitializeComponent();
		DataContext = viewModel;
		viewModel.ExportRequested += (_, format) =>
		{
			// Any format other than "csv" is written as an Excel workbook.
			var csv = format == "csv";
			var dialog = new SaveFileDialog
			{
				FileName = string.Concat(viewModel.ExportFileName.Split(Path.GetInvalidFileNameChars())),
				Filter = csv ? "Fichier CSV (*.csv)|*.csv" : "Classeur Excel (*.xlsx)|*.xlsx",
				DefaultExt = csv ? ".csv" : ".xlsx"
			};

			// Cancelling the save dialog writes nothing and shows no notification.
			if (dialog.ShowDialog(this) != true) return;

			try
			{
				// UTF8Encoding(true) writes a byte order mark at the start of the CSV file.
				if (csv) File.WriteAllText(dialog.FileName, viewModel.Csv(), new UTF8Encoding(true));
				else File.WriteAllBytes(dialog.FileName, viewModel.Workbook());
				notifications.Success($"Exporté : {Path.GetFileName(dialog.FileName)}", viewModel.Title);
			}
			catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
			{
				notifications.Error("Impossible d'écrire le fichier (est-il ouvert dans Excel ?) : " + exception.Message, viewModel.Title);
			}
		};
	}
}
