namespace QuadaNex.Application.Dto;

/// <summary>Alerte de niveau salarié : retraite à venir, SMIG/SMAG, informations manquantes…</summary>
public enum EmployeeAlertKind
{
    /// <summary>
    /// Order follows the declaration. Do not renumber if values are stored.
    /// </summary>
    Retirement,
    MinimumWage,
    MissingInformation,
    MaternityReturn,
    AnapecContractEnd,
    BankAccount,
}

/// <summary>Niveau d'une alerte.</summary>
public enum AlertLevel { Info, Warning, Danger }
