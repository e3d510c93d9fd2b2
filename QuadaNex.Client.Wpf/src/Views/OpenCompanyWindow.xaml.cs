/*
 * Shows the list of companies sorted by name, with instant filtering on name, code and IceNumber,
 * and returns the user's decision through Choice. A company carries a CompanyDto when one is
 * opened, and New returns CompanyChoice(null). _items is the source collection and _companies is
 * the filtered view over it, so removing an item after a deletion updates the grid directly. A
 * load error disables opening and creation. The current company is marked IsCurrent and can never
 * be deleted. Deletion is delegated to an optional callback that also controls whether the Delete
 * button is shown.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Models;

namespace QuadaNex.Client.Wpf.Views
{
    /// <summary>Choix du dossier à ouvrir : recherche instantanée sur la liste des dossiers.</summary>
    public partial class OpenCompanyWindow : Window
    {
        private readonly ListCollectionView _companies;
        private readonly ObservableCollection<CompanyChoiceItem> _items;
        private readonly Func<CompanyDto, Window, Task<bool>> _deleteCompany;
        private readonly bool _canOpen;

        public OpenCompanyWindow(
            IReadOnlyList<CompanyDto> companies,
            Guid? currentId,
            string loadError = null,
            bool allowCreate = true,
            Guid? preselectedId = null,
            string cancelLabel = "Annuler",
            Func<CompanyDto, Window, Task<bool>> deleteCompany = null)
        {
            _deleteCompany = deleteCompany;
            // Set before InitializeComponent because XAML handlers can already call
            // UpdateSelectionState while the window is being built.
            _canOpen = loadError == null;
            InitializeComponent();
            CancelButton.Content = cancelLabel;
            IntroText.Text = currentId == null
                ? "Choisissez le dossier à ouvrir."
                : "Un seul dossier est ouvert à la fois : les onglets ouverts seront fermés à l'ouverture d'un autre dossier.";
            NewButton.Visibility = allowCreate ? Visibility.Visible : Visibility.Collapsed;
            DeleteButton.Visibility = deleteCompany != null ? Visibility.Visible : Visibility.Collapsed;
            if (loadError != null)
            {
                ErrorText.Text = loadError;
                ErrorText.Visibility = Visibility.Visible;
                NewButton.IsEnabled = false;
                OpenButton.IsEnabled = false;
            }

            var items = companies
                .OrderBy(c => c.Name)
                .Select(c => new CompanyChoiceItem(c, c.Id == currentId))
                .ToList();
            _items = new ObservableCollection<CompanyChoiceItem>(items);
            _companies = new ListCollectionView(_items);
            // With an empty search box, Contains("") is true for every item, so all companies are
            // shown.
            _companies.Filter = value => value is CompanyChoiceItem c
                && (c.Name.Contains(SearchBox.Text.Trim(), StringComparison.CurrentCultureIgnoreCase)
                    || c.Code.Contains(SearchBox.Text.Trim(), StringComparison.CurrentCultureIgnoreCase)
                    || c.IceNumber.Contains(SearchBox.Text.Trim(), StringComparison.CurrentCultureIgnoreCase));
            CompanyGrid.ItemsSource = _companies;
            // The order of preference is the current company, then preselectedId, then the first
            // by name. With no preselectedId the middle test never matches, and an empty list
            // leaves nothing selected.
            CompanyGrid.SelectedItem = items.FirstOrDefault(i => i.IsCurrent)
                                       ?? items.FirstOrDefault(i => i.Company.Id == preselectedId)
                                       ?? items.FirstOrDefault();
            UpdateSelectionState();

            Loaded += (_, _) =>
            {
                if (CompanyGrid.SelectedItem != null)
                {
                    CompanyGrid.ScrollIntoView(CompanyGrid.SelectedItem);
                }
                SearchBox.Focus();
            };
        }

        public CompanyChoice Choice { get; private set; }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The TextChanged handler can run during InitializeComponent, before the view exists.
            if (_companies == null)
            {
                return;
            }
            var selected = CompanyGrid.SelectedItem;
            _companies.Refresh();
            // The selection is kept if it still passes the filter; otherwise the first visible
            // match is selected, or nothing if there is none.
            CompanyGrid.SelectedItem = selected != null && _companies.Contains(selected)
                ? selected
                : _companies.Cast<CompanyChoiceItem>().FirstOrDefault();
            if (CompanyGrid.SelectedItem != null)
            {
                CompanyGrid.ScrollIntoView(CompanyGrid.SelectedItem);
            }
            UpdateSelectionState();
        }

        private void CompanyGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectionState();
        }

        private void UpdateSelectionState()
        {
            // Named elements are assigned one by one during InitializeComponent, so early calls
            // return before touching a control that is still null.
            if (OpenButton == null || EmptyText == null)
            {
                return;
            }
            OpenButton.IsEnabled = _canOpen && CompanyGrid.SelectedItem is CompanyChoiceItem;
            // Requiring more than one item means the last remaining company cannot be deleted
            // here.
            DeleteButton.IsEnabled = _canOpen
                && CompanyGrid.SelectedItem is CompanyChoiceItem { IsCurrent: false }
                && _items.Count > 1;
            // The no-match message appears only when a non-blank search hides everything, not when
            // the list is empty to begin with.
            EmptyText.Visibility = _companies?.IsEmpty == true && SearchBox.Text.Trim().Length > 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void Search_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape clears the filter only when there is text, and it is marked handled so it
            // goes no further; on an empty box it passes through.
            if (e.Key == Key.Escape && SearchBox.Text.Length > 0)
            {
                SearchBox.Clear();
                e.Handled = true;
            }
            else if (e.Key == Key.Down && CompanyGrid.SelectedItem != null)
            {
                CompanyGrid.Focus();
                e.Handled = true;
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Needed here because the double-click handler calls this method directly, bypassing
            // the disabled Open button.
            if (!_canOpen)
            {
                return;
            }
            if (!(CompanyGrid.SelectedItem is CompanyChoiceItem item))
            {
                ErrorText.Text = "Sélectionnez un dossier.";
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            Choice = new CompanyChoice(item.Company);
            DialogResult = true;
        }

        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (_deleteCompany is null || !(CompanyGrid.SelectedItem is CompanyChoiceItem { IsCurrent: false } item))
            {
                return;
            }
            // The callback gets this window and returns false when nothing was deleted, for
            // example when the user declines or the deletion fails, and the list is then left as
            // it is.
            if (!await _deleteCompany(item.Company, this))
            {
                return;
            }
            // Removing the item from the source collection updates the view, and the selection
            // falls back to the current company or the first visible item.
            _items.Remove(item);
            CompanyGrid.SelectedItem = _companies.Cast<CompanyChoiceItem>().FirstOrDefault(i => i.IsCurrent)
                ?? _companies.Cast<CompanyChoiceItem>().FirstOrDefault();
            UpdateSelectionState();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            // A null company means "create a new one" rather than open.
            Choice = new CompanyChoice(null);
            DialogResult = true;
        }

        private void CompanyGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Finds the row that contains the clicked element, so double-clicks on headers or on
            // empty space are ignored.
            if (!(ItemsControl.ContainerFromElement(CompanyGrid, e.OriginalSource as DependencyObject) is DataGridRow row))
            {
                return;
            }
            CompanyGrid.SelectedItem = row.Item;
            Open_Click(sender, e);
        }
    }
}
