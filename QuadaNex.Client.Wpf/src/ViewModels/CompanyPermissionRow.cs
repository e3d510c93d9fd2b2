/*
 * Holds one company's access flag and per-module rights for the matrix, and keeps a text summary
 * of them current. Allowed and every module row raise RightsSummary changes. Load sets the flag
 * and every module from a CompanyAccess, then raises an empty-name change so bindings refresh all
 * properties.
 */
using System.ComponentModel;
using System.Linq;
using QuadaNex.Application.Security;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Une ligne de la matrice : une société et, pour chacun des modules, le droit que l'opérateur
/// y détient.
/// </summary>
public sealed class CompanyPermissionRow : INotifyPropertyChanged
{
    private bool _allowed;

    public CompanyPermissionRow(Guid id, string name)
    {
        Id = id;
        Name = name;
        // Modules is filled by its initializer before this body runs, so every module row gets
        // subscribed here.
        foreach (var module in Modules)
            module.PropertyChanged += (_, _) =>
            {
                PropertyChanged?.Invoke(this, new(nameof(RightsSummary)));
            };
    }

    public Guid Id { get; }
    public string Name { get; }

    /// <summary>
    /// L'opérateur a-t-il un accès à cette société ?
    /// </summary>
    public bool Allowed
    {
        get => _allowed;
        set
        {
            if (_allowed == value) return;
            _allowed = value;
            PropertyChanged?.Invoke(this, new(nameof(Allowed)));
            PropertyChanged?.Invoke(this, new(nameof(RightsSummary)));
        }
    }

    /// <summary>
    /// The checks run in order and the first match wins; for example, three modules at Read, None
    /// and None give "Droits personnalisés · 1 / 3 modules".
    /// </summary>
    public string RightsSummary => !Allowed ? "Aucun accès"
        : Modules.All(m => m.Rights == ModulePermissionRow.FullAccess) ? "Tous les droits"
        : Modules.All(m => m.Rights == AccessRight.Read) ? "Lecture seule"
        : Modules.All(m => m.Rights == AccessRight.None) ? "Aucun droit"
        : $"Droits personnalisés · {Modules.Count(m => m.Rights != AccessRight.None)} / " +
          $"{Modules.Count} modules";

    public event PropertyChangedEventHandler? PropertyChanged;

    public IReadOnlyList<ModulePermissionRow> Modules { get; } = Enum.GetValues<SecurityModule>()
        .Select(m => new ModulePermissionRow(m)).ToArray();

    public void ApplyRights(AccessRight rights)
    {
        foreach (var module in Modules) module.Load(rights);
    }

    public void Load(CompanyAccess? access)
    {
        Allowed = access is not null;
        foreach (var module in Modules)
        {
            var existing = access?.Modules.FirstOrDefault(m => m.Module == module.Module);
            // When access is null or has no entry for this module, the module falls back to None.
            module.Load(existing?.Rights ?? AccessRight.None);
        }

        PropertyChanged?.Invoke(this, new(string.Empty));
    }
}
