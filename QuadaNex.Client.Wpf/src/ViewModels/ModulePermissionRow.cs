/*
 * Holds the rights of one security module as four checkboxes plus an "all rights" shortcut. Every
 * change is folded into one AccessRight flag value. Checking any right also grants Read, and
 * unchecking Read clears every right. Each change raises PropertyChanged with an empty name, so
 * all checkbox bindings refresh together.
 */
using System.ComponentModel;
using QuadaNex.Application.Security;

namespace QuadaNex.Client.Wpf.ViewModels
{
    /// <summary>Les droits d'un module, tels qu'ils sont saisis à l'écran.</summary>
    public sealed class ModulePermissionRow : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the value AllRights compares against. A row counts as full access only when
        /// exactly these four flags are set.
        /// </summary>
        public const AccessRight FullAccess = AccessRight.Read | AccessRight.Modify | AccessRight.Validate | AccessRight.Delete;

        public ModulePermissionRow(SecurityModule module) => Module = module;

        public SecurityModule Module { get; }

        /// <summary>
        /// A module without a label here throws when the label is read.
        /// </summary>
        public string Label => Module switch
        {
            SecurityModule.Employees => "Salariés",
            SecurityModule.Payroll => "Paie (bulletins, absences, prêts)",
            SecurityModule.Declarations => "Déclarations",
            SecurityModule.Reports => "États",
            SecurityModule.Parameters => "Paramètres",
            _ => throw new InvalidOperationException(),
        };

        public AccessRight Rights { get; private set; }

        public bool Read { get => Rights.HasFlag(AccessRight.Read); set => Set(AccessRight.Read, value); }
        public bool Modify { get => Rights.HasFlag(AccessRight.Modify); set => Set(AccessRight.Modify, value); }
        public bool Validate { get => Rights.HasFlag(AccessRight.Validate); set => Set(AccessRight.Validate, value); }
        public bool Delete { get => Rights.HasFlag(AccessRight.Delete); set => Set(AccessRight.Delete, value); }

        /// <summary>Raccourci « tous les droits ».</summary>
        public bool AllRights
        {
            get => Rights == FullAccess;
            // Checking sets all four flags and unchecking clears everything, both without the
            // cascade in Set.
            set => Load(value ? FullAccess : AccessRight.None);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Charge les droits d'un module sans repasser par la règle de cascade.</summary>
        public void Load(AccessRight rights)
        {
            Rights = rights;
            // An empty property name tells WPF bindings that every property may have changed, so
            // Read, Modify, Validate, Delete and AllRights are all re-read.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        private void Set(AccessRight right, bool value)
        {
            // Granting also adds Read. For example, checking Delete on None gives Read | Delete,
            // while unchecking Modify on Read | Modify leaves Read.
            var rights = value ? Rights | right | AccessRight.Read : Rights & ~right;
            // Unchecking Read drops every right, because the other rights are never kept without
            // it.
            if (right == AccessRight.Read && !value)
                rights = AccessRight.None;
            Load(rights);
        }
    }
}
