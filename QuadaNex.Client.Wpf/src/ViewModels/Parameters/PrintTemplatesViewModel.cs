using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Smartmill.Sdk.Wpf.Utils;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Services.Printing;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// Page <i>Modèles d'impression</i> (standard, catégorie Application) : le texte des documents vit
/// dans des modèles Word que l'on peut modifier.
///
/// La page ne génère rien elle-même : elle montre où sont les modèles, le catalogue des champs qu'un
/// modèle peut afficher (à copier dans Word dès qu'ils manquent), contrôle un modèle en lecture
/// seule, ouvre le modèle choisi dans Word ou le fait repartir du modèle standard.
/// </summary>
public sealed class PrintTemplatesViewModel : IParameterPage, INotifyPropertyChanged
{
    /// <summary>
    /// Shared disabled command for the page actions that do not apply here.
    /// </summary>
    static readonly ICommand Never = new RelayCommand(_ => { }, _ => false);

    readonly IPrintService _print;
    readonly INotificationService _notifications;
    readonly List<PrintFieldRow> _fields = new();

    PrintTemplateRow? _selected;
    string _search = string.Empty;
    bool _hasChecked;
    string _newModelName = string.Empty;

    public PrintTemplatesViewModel(IPrintService print, INotificationService notifications)
    {
        _print = print;
        _notifications = notifications;

        FieldsView = CollectionViewSource.GetDefaultView(_fields);
        FieldsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PrintFieldRow.Group)));
        FieldsView.Filter = item => item is PrintFieldRow row && Matches(row);

        RefreshCommand = new RelayCommand(_ => Load());
        OpenCommand = new RelayCommand(_ => Open(), _ => Selected?.Path is not null);
        OpenFolderCommand = new RelayCommand(_ => OpenFolder());
        CheckCommand = new RelayCommand(_ => Check(), _ => Selected?.Path is not null);
        RestoreCommand = new RelayCommand(_ => Restore(), _ => Selected is { IsShipped: true, IsUnchanged: false });
        CreateModelCommand = new RelayCommand(_ => CreateModel(), _ => Selected is { IsPayslip: true, Path: not null }
            && !string.IsNullOrWhiteSpace(NewModelName));
        CopyCommand = new RelayCommand(field => Copy(field as PrintField));
    }

    /// <summary>Confirmations — branchées par la fenêtre.</summary>
    public Func<string, string, bool>? Confirm { get; set; }

    /// <summary>Met le texte dans le presse-papiers — branché par la fenêtre.</summary>
    public Action<string>? SetClipboard { get; set; }

    public string Title => "Modèles d'impression";

    public string Subtitle => "Les documents s'impriment à partir de modèles Word que vous pouvez modifier : ouvrez"
        + " le modèle dans Word, copiez ici les champs à ajouter et collez-les, enregistrez, puis vérifiez le"
        + " modèle. Les modèles sont propres à la société ouverte, sur ce poste.";

    // Page de commandes : rien ne s'« enregistre » ici.
    public bool HasChanges => false;
    public bool IsEditable => false;
    public bool ShowsAdd => false;
    public ICommand AddCommand => Never;
    public ICommand SaveCommand => Never;
    public ICommand RefreshCommand { get; }

    public ICommand OpenCommand { get; }
    public ICommand OpenFolderCommand { get; }
    public ICommand CheckCommand { get; }
    public ICommand RestoreCommand { get; }
    public ICommand CreateModelCommand { get; }
    public ICommand CopyCommand { get; }

    /// <summary>Dossier de la société ouverte : fixe, donc en lecture seule — le bouton Ouvrir le crée.</summary>
    public string Folder => _print.TemplatesFolder;

    public ObservableCollection<PrintTemplateRow> Templates { get; } = new();
    public ObservableCollection<TemplateIssue> Issues { get; } = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Modèle choisi : le catalogue des champs propres à son document est rechargé.</summary>
    public PrintTemplateRow? Selected
    {
        get => _selected;
        set
        {
            // Only a real change reloads the catalogue and discards the last check result.
            if (Equals(_selected, value))
                return;
            _selected = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasSelection));
            ShowFields();
            ClearIssues();
            // Command availability depends on the selection, which WPF does not watch by itself.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool HasSelection => Selected is not null;

    public ICollectionView FieldsView { get; }

    /// <summary>Champs du modèle choisi qui passent le filtre de recherche.</summary>
    public int FieldCount => _fields.Count(Matches);

    /// <summary>Filtre du catalogue : « facture » isole les champs de facture, « matricule » tout ce
    /// qui s'y rapporte. Plusieurs mots = tous les mots.</summary>
    public string Search
    {
        get => _search;
        set
        {
            if (_search == value)
                return;
            // Null from a binding is stored as empty, which Matches treats as no filter.
            _search = value ?? string.Empty;
            OnPropertyChanged();
            // The view re-runs Matches on every row; FieldCount is recounted separately because it
            // does not come from the view.
            FieldsView.Refresh();
            OnPropertyChanged(nameof(FieldCount));
        }
    }

    /// <summary>Nom du nouveau modèle de bulletin : libre (« Stagiaire »), remplit
    /// <c>BulletinDePaie - &lt;nom&gt;.docx</c> ; les modèles existants restent visibles dans la liste.</summary>
    public string NewModelName
    {
        get => _newModelName;
        set
        {
            if (_newModelName == value)
                return;
            _newModelName = value ?? string.Empty;
            OnPropertyChanged();
            // CreateModel's availability depends on the name being non-blank.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Le modèle choisi a été contrôlé (bouton « Vérifier le modèle »).</summary>
    public bool HasChecked
    {
        get => _hasChecked;
        private set
        {
            _hasChecked = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CheckSummary));
            OnPropertyChanged(nameof(CheckIsClean));
        }
    }

    public bool CheckIsClean => HasChecked && Issues.Count == 0;

    public string CheckSummary
    {
        get
        {
            if (!HasChecked)
                return string.Empty;

            // Issues not flagged as errors count as warnings; e.g. 2 errors and 1 warning gives "2
            // erreurs et 1 avertissement : …".
            int errors = Issues.Count(i => i.IsError);
            int warnings = Issues.Count - errors;

            if (errors == 0 && warnings == 0)
                return "Aucun problème : tous les champs du modèle sont connus et bien placés.";

            var parties = new List<string>();
            if (errors > 0)
                parties.Add($"{errors} erreur{(errors > 1 ? "s" : string.Empty)}");
            if (warnings > 0)
                parties.Add($"{warnings} avertissement{(warnings > 1 ? "s" : string.Empty)}");
            return string.Join(" et ", parties) + (errors > 0 ? " : les champs en erreur ne s'impriment pas correctement." : ".");
        }
    }

    // --- chargement ------------------------------------------------------

    /// <summary>Reconstruit la liste des documents et de leurs modèles dans le dossier de la société
    /// ouverte, sur ce poste. Crée les modèles standard qui n'y sont pas encore.</summary>
    public void Load()
    {
        var keep = Selected?.Name; // modèle sélectionné, à conserver
        string folder = Folder;

        try
        {
            // A failure to write the defaults is only warned about; the list is still built from
            // whatever files exist, with missing ones shown as absent.
            PrintTemplates.EnsureDefaults(folder);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _notifications.Warning(
                "Le dossier des modèles n'est pas accessible en écriture : " + ex.Message,
                Title);
        }

        var rows = new List<PrintTemplateRow>();
        foreach (var name in PrintTemplates.DefaultNames)
        {
            var document = PrintFieldCatalog.For(name);
            if (document is null)
                continue;

            var path = PrintTemplates.FileOf(folder, name);
            rows.Add(new PrintTemplateRow(name, document, path, IsShipped: true,
                IsUnchanged: path is not null && PrintTemplates.IsUnchangedDefault(path, name)));
        }

        // Modèles ajoutés par l'utilisateur : « BulletinDePaie - X.docx » ou .dotx (autre qu'un modèle standard).
        if (Directory.Exists(folder))
        {
            // A user model may exist as both .docx and .dotx; Distinct keeps one row per name, and
            // standard names are skipped since they were already listed above.
            foreach (var name in Directory.EnumerateFiles(folder, "BulletinDePaie - *.*")
                         .Where(f => f.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)
                                     || f.EndsWith(".dotx", StringComparison.OrdinalIgnoreCase))
                         .Select(f => Path.GetFileNameWithoutExtension(f))
                         .Where(n => !PrintTemplates.IsDefaultName(n))
                         .Distinct(StringComparer.OrdinalIgnoreCase)
                         .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase))
            {
                // Added models are always treated as payslips: Documents[0] is the document that
                // IsPayslip compares against by reference, so CreateModel stays available on them.
                rows.Add(new PrintTemplateRow(name, PrintFieldCatalog.Documents[0],
                    PrintTemplates.FileOf(folder, name),
                    IsShipped: false, IsUnchanged: false));
            }
        }

        Templates.Clear();
        foreach (var row in rows)
            Templates.Add(row);

        OnPropertyChanged(nameof(Folder));
        // Clearing the field first makes the Selected setter see a change even when the same row
        // instance is kept, so fields, issues and command states are always rebuilt after a
        // reload.
        _selected = null;
        // Keeps the previously chosen template by name (case-insensitive, as file names on
        // Windows); when it has vanished, falls back to the first row, or null on an empty list.
        Selected = Templates.FirstOrDefault(t => string.Equals(t.Name, keep, StringComparison.OrdinalIgnoreCase))
                   ?? Templates.FirstOrDefault();
    }

    // --- contrôle ---------------------------------------------------------

    /// <summary>Relit le modèle choisi (en lecture seule) et liste les champs du catalogue, inconnus du
    /// pipeline d'impression ou placés en dehors du groupe attendu.</summary>
    public void Check()
    {
        if (Selected?.Path is not { } path)
            return;

        Issues.Clear();
        try
        {
            // Sorted by severity so the list is grouped by severity; HasChecked is only set when
            // reading succeeded, so a failed read leaves the summary empty.
            foreach (var issue in TemplateInspector.Inspect(path, Selected.Document)
                         .OrderBy(i => i.Severity))
            {
                Issues.Add(issue);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _notifications.Error("Le modèle n'a pas pu être lu : " + ex.Message, Title);
            return;
        }

        // Always assigned, even when already true, so the summary and clean flag are re-raised
        // after the issues changed.
        HasChecked = true;
    }

    // --- actions ------------------------------------------------------------

    /// <summary>Ouvre le modèle choisi dans Word.</summary>
    void Open()
    {
        if (Selected?.Path is not { } path)
            return;

        try
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            _notifications.Information(
                "Après vos modifications, enregistrez le modèle dans Word puis cliquez sur « Vérifier le modèle ».",
                Selected.Title);
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            _notifications.Error(
                "Le modèle n'a pas pu être ouvert (Word ou LibreOffice est-il installé ?) : " + ex.Message,
                Title);
        }
    }

    /// <summary>Ouvre le dossier des modèles dans l'Explorateur.</summary>
    void OpenFolder()
    {
        try
        {
            Directory.CreateDirectory(Folder);
            // The folder is quoted so a path with spaces reaches Explorer as one argument; it is
            // created first so Explorer never opens a missing path.
            Process.Start(new ProcessStartInfo("explorer.exe", "\"" + Folder + "\"") { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException or UnauthorizedAccessException)
        {
            _notifications.Error("Le dossier n'a pas pu être ouvert : " + ex.Message, Title);
        }
    }

    /// <summary>Met le modèle du programme à la place du modèle modifié (sauvegarde d'abord).</summary>
    void Restore()
    {
        var decision = Selected;
        if (decision is null || !decision.IsShipped)
            return;

        string message = $"Remplacer « {decision.FileName} » par le modèle standard ?\n\n"
            + "Vos modifications sont d'abord copiées dans le sous-dossier « Sauvegardes »"
            + " du dossier des modèles.";
        // Without a wired Confirm the restore goes ahead unasked.
        if (Confirm is not null && !Confirm(message, "Revenir au modèle standard"))
            return;

        try
        {
            var saved = PrintTemplates.RestoreDefault(Folder, decision.Name);
            _notifications.Success(
                saved is null
                    ? "Le modèle standard a été écrit."
                    : "Le modèle standard est rétabli. L'ancien modèle est copié dans " + saved + ".",
                decision.Title);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            _notifications.Error(
                "Le modèle n'a pas pu être remplacé (est-il ouvert dans Word ?) : " + ex.Message,
                Title);
        }

        // Reloads even after a failure, so the state column reflects what is really on disk.
        Load();
    }

    /// <summary>Crée un modèle de bulletin à partir du modèle de bulletin choisi (nom libre, voir
    /// <see cref="PrintTemplates.CreatePayslipModel"/>).</summary>
    void CreateModel()
    {
        if (Selected is not { IsPayslip: true, Path: { } baseFile })
            return;

        try
        {
            string created = PrintTemplates.CreatePayslipModel(Folder, baseFile, NewModelName);
            string name = Path.GetFileNameWithoutExtension(created);
            // Cleared before Load so the create button is disabled again as soon as the model
            // exists.
            NewModelName = string.Empty;
            _notifications.Success(
                "Le modèle est créé : modifiez-le dans Word, puis choisissez-le dans le profil de paie (colonne « Modèle de bulletin »).",
                name);

            Load();
            // Load has just reselected the previous row; this moves the selection to the new file,
            // and keeps the reloaded choice when the name is not found.
            Selected = Templates.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                       ?? Selected;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            _notifications.Error(ex.Message, "Nouveau modèle de bulletin");
        }
    }

    /// <summary>Copie le placeholder du champ dans le presse-papiers, à coller tel quel dans Word.</summary>
    void Copy(PrintField? field)
    {
        if (field is null)
            return;

        try
        {
            // Without a wired SetClipboard nothing is copied, yet the message is still shown.
            SetClipboard?.Invoke(field.Placeholder);
            _notifications.Information(field.Placeholder + " est copié : collez-le dans Word (Ctrl+V).",
                null, TimeSpan.FromSeconds(3));
        }
        catch (ExternalException)
        {
            _notifications.Warning("Le presse-papiers est occupé par une autre application : réessayez.", Title);
        }
    }

    // --- outils d'affichage ------------------------------------------------

    void ShowFields()
    {
        _fields.Clear();

        if (Selected is { } decision)
        {
            // Catalogue du document choisi, groupe par groupe.
            foreach (var group in decision.Document.Groups)
            {
                _fields.AddRange(group.Fields.Select(f => new PrintFieldRow(group, f)));
            }
        }

        FieldsView.Refresh();
        OnPropertyChanged(nameof(FieldCount));
    }

    void ClearIssues()
    {
        Issues.Clear();
        HasChecked = false;
    }

    bool Matches(PrintFieldRow row)
    {
        if (string.IsNullOrWhiteSpace(_search))
            return true;

        // Accents et casse ignorés : « examen » trouve tous ses champs, « année » aussi.
        string haystack = TemplateInspector.Fold(row.Field.Path + " " + row.Field.Description + " " + row.Group.Title);
        // Every word must appear after folding, so "bulletin net" requires both; the text searched
        // covers path, description and group title.
        return _search.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .All(word => haystack.Contains(TemplateInspector.Fold(word), StringComparison.Ordinal));
    }

    void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
