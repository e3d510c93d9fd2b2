/*
 * Drives a two-step wizard that creates a company file: first the company details, then its
 * opening accounting year. _step selects the page. GoNext and GoBack only switch pages, so callers
 * must run Validate for the current step before moving on. The year defaults to the current
 * calendar year, with a label derived from its dates. The label follows date changes until it is
 * edited by hand. ToRequest packs the fields into a NewCompanyRequest and assumes Validate has
 * accepted both dates.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Client.Wpf.ViewModels
{
    public sealed class NewCompanyWizardViewModel : INotifyPropertyChanged
    {
        private const int MaxNameLength = 200;

        private readonly bool _isFirstCompany;
        /// <summary>
        /// Value 0 is the company step and 1 is the year step. No other value is ever set.
        /// </summary>
        private int _step;
        private string _name = string.Empty;
        private string _iceNumber = string.Empty;
        private string _cnssNumber = string.Empty;
        private string _phone = string.Empty;
        private string _email = string.Empty;
        private string _label;
        /// <summary>
        /// Last label generated from the dates. Comparing Label with it tells whether the user has
        /// edited the label.
        /// </summary>
        private string _autoLabel;
        private DateTime? _startDate;
        private DateTime? _endDate;

        public event PropertyChangedEventHandler? PropertyChanged;

        public NewCompanyWizardViewModel(bool isFirstCompany)
        {
            _isFirstCompany = isFirstCompany;
            _startDate = new DateTime(DateTime.Today.Year, 1, 1);
            // A 1 January start gives an end date of 31 December of the same year.
            _endDate = _startDate.Value.AddYears(1).AddDays(-1);
            // Both fields start equal, so the label counts as untouched and follows later date
            // changes.
            _label = _autoLabel = Exercice.DefaultLabel(_startDate.Value, _endDate.Value);
        }

        public string Title => "Nouveau dossier";

        public string Intro => _isFirstCompany
            ? "Aucun dossier n'existe encore : créez le premier pour commencer."
            : "Un seul dossier est ouvert à la fois : le nouveau dossier sera ouvert une fois créé, et les onglets ouverts seront fermés.";

        public string StepText => IsCompanyStep ? "Étape 1 sur 2 · Société" : "Étape 2 sur 2 · Exercice de départ";

        public bool IsCompanyStep => _step == 0;

        public bool IsExerciceStep => _step == 1;

        public string NextText => IsExerciceStep ? "Créer le dossier" : "Suivant";

        public string Name { get => _name; set => Set(ref _name, value ?? string.Empty); }

        public string IceNumber { get => _iceNumber; set => Set(ref _iceNumber, value ?? string.Empty); }

        public string CnssNumber { get => _cnssNumber; set => Set(ref _cnssNumber, value ?? string.Empty); }

        public string Phone { get => _phone; set => Set(ref _phone, value ?? string.Empty); }

        public string Email { get => _email; set => Set(ref _email, value ?? string.Empty); }

        public string Label { get => _label; set => Set(ref _label, value ?? string.Empty); }

        public DateTime? StartDate
        {
            get => _startDate;
            set { if (Set(ref _startDate, value)) RefreshAutoLabel(); }
        }

        public DateTime? EndDate
        {
            get => _endDate;
            set { if (Set(ref _endDate, value)) RefreshAutoLabel(); }
        }

        public void GoNext()
        {
            _step = 1;
            // No validation happens here. The derived step properties are re-raised so the page
            // and buttons switch.
            NotifyStepChanged();
        }

        public void GoBack()
        {
            _step = 0;
            NotifyStepChanged();
        }

        /// <summary>Message d'erreur sur l'étape courante, ou <c>null</c> si elle est valide.</summary>
        public string? Validate()
        {
            // Only the current step is checked. The company fields are not re-checked on the
            // second step.
            if (IsCompanyStep)
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return "Saisissez la raison sociale du dossier.";
                // The length is measured after trimming, matching the trimmed name that ToRequest
                // sends.
                if (Name.Trim().Length > MaxNameLength)
                    return $"La raison sociale ne peut pas dépasser {MaxNameLength} caractères.";
                return null;
            }

            if (Label.Trim().Length > 100)
                return "Le libellé ne peut pas dépasser 100 caractères.";
            if (StartDate is null || EndDate is null)
                return "Saisissez la date de début et la date de fin de l'exercice.";
            if (EndDate <= StartDate)
                return "La date de fin doit être postérieure à la date de début.";
            return null;
        }

        /// <summary>
        /// Only the name is trimmed. The other fields are sent as typed, and the ! operators rely
        /// on Validate having rejected missing dates.
        /// </summary>
        public NewCompanyRequest ToRequest() => new(
            Name.Trim(), IceNumber, CnssNumber, Phone, Email, Label, StartDate!.Value, EndDate!.Value);

        /// <summary>
        /// Le libellé suit les dates tant que le technicien ne l'a pas retouché : il ne sert que de valeur
        /// par défaut. Un libellé déjà personnalisé n'est jamais écrasé.
        /// </summary>
        private void RefreshAutoLabel()
        {
            // With missing or inverted dates, the label and _autoLabel are left as they were until
            // the dates become valid.
            if (StartDate is not { } start || EndDate is not { } end || end <= start)
                return;

            // The comparison must use the previous _autoLabel, before it is recomputed, or an
            // untouched label would look customised and stop following the dates.
            var field = Label == _autoLabel;
            _autoLabel = Exercice.DefaultLabel(start, end);
            if (field)
                Label = _autoLabel;
        }

        /// <summary>
        /// These four properties are computed from _step and have no setter, so each is raised by
        /// hand.
        /// </summary>
        private void NotifyStepChanged()
        {
            OnPropertyChanged(nameof(IsCompanyStep));
            OnPropertyChanged(nameof(IsExerciceStep));
            OnPropertyChanged(nameof(StepText));
            OnPropertyChanged(nameof(NextText));
        }

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // An unchanged value raises nothing and returns false. StartDate and EndDate rely on
            // this to skip refreshing the label.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
