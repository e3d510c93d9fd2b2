namespace QuadaNex.Client.Wpf.ViewModels;

public sealed partial class EmployeeCardViewModel
{
    /// <summary>La fiche montre un salarié déjà enregistré (pas une création).</summary>
    public bool IsExisting => _id is not null;

    /// <summary>Le salarié a une date de sortie.</summary>
    public bool IsTerminated => TerminationDate is not null;
}
