using System.Text;
using System.Windows;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Déclaration annuelle de l'IR (état 9421) : contrôles puis fichier XML à déposer.</summary>
public partial class IncomeTaxDeclarationDialog : Window
{
    public IncomeTaxDeclarationDialog(IncomeTaxDeclarationViewModel viewModel, INotificationService notifications)
    {
        InitializeComponent();
        DataContext = viewModel;
        // Le XML se déclare en UTF-8 : il est écrit sans BOM, comme le générateur l'annonce.
        viewModel.SaveRequested += (_, _) => DeclarationFiles.Save(this, viewModel.XmlFileName, "Fichier XML (*.xml)|*.xml",
            path => File.WriteAllText(path, viewModel.Xml ?? string.Empty, new UTF8Encoding(false)), notifications, viewModel.Title);
    }
}
